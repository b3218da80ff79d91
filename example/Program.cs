/*
 * The start: does MelonLoader's part and the game's part. It loads the InstantRewards assembly and
 * starts the mod through the loader stand-in, then runs every coroutine of the game stand-in and
 * prints the game time each took.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using MelonLoader;
using UnityEngine;

public class Program
{
    public static void Main()
    {
        MelonMod.Load(Assembly.Load("InstantRewards"));
        foreach (Type controller in typeof(RewardsController).Assembly.GetTypes())
        {
            foreach (MethodInfo coroutine in controller.GetMethods(BindingFlags.Public | BindingFlags.Instance
                | BindingFlags.DeclaredOnly))
            {
                if (coroutine.ReturnType != typeof(IEnumerator)) continue;
                float seconds = Run((IEnumerator)coroutine.Invoke(Activator.CreateInstance(controller), null));
                Console.WriteLine(controller.Name + "." + coroutine.Name + ": "
                    + seconds.ToString("0.00", CultureInfo.InvariantCulture) + " s");
            }
        }
    }

    /*
     * Runs a coroutine to its end as Unity's coroutine runner counts game time: each step is one
     * frame, and a yielded wait adds its seconds.
     */
    public static float Run(IEnumerator coroutine)
    {
        float seconds = 0f;
        while (coroutine.MoveNext())
        {
            seconds += Time.deltaTime;
            WaitForSeconds wait = coroutine.Current as WaitForSeconds;
            WaitForSecondsRealtime waitRealtime = coroutine.Current as WaitForSecondsRealtime;
            if (wait != null) seconds += wait.Seconds;
            if (waitRealtime != null) seconds += waitRealtime.Seconds;
        }
        return seconds;
    }
}
