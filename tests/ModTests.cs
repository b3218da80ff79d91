/*
 * The mod is started once for the whole run through the loader stand-in, as the start does, with
 * BossRewards saved as off: its patches and the console belong to the whole test process, so every
 * test is in one collection.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using MelonLoader;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds this once for the "Mod" collection. It loads the mod with a saved settings file in
/// place, keeps everything the load printed in Log, then deletes the UserData folder from the
/// working directory.
/// </summary>
public class StartedMod
{
    public readonly MelonMod Mod;
    public readonly string Log;

    public StartedMod()
    {
        Directory.CreateDirectory("UserData");
        // Written before Load because the preferences category reads the file when it is created.
        // It takes "name = value" lines found under a matching [section] header.
        File.WriteAllText(Path.Combine("UserData", "MelonPreferences.cfg"), "[InstantRewards]\nBossRewards = false\n");
        MelonMod mod = null;
        // Load runs inside the delegate because Capture takes only an Action, so the mod is handed
        // out through the captured local.
        Log = Capture(delegate { mod = MelonMod.Load(Assembly.Load("InstantRewards")); });
        Mod = mod;
        Directory.Delete("UserData", true);
    }

    /// <summary>
    /// If the action throws, the finally block still puts the real console back and the exception
    /// propagates, so no log is returned.
    /// </summary>
    public static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}

/// <summary>
/// This name ties the fixture to the Collection("Mod") attribute below. Tests in one collection
/// share one StartedMod and do not run in parallel, which the shared patches and console need.
/// </summary>
[CollectionDefinition("Mod")]
public class ModCollection : ICollectionFixture<StartedMod>
{
}

[Collection("Mod")]
public class ModTests
{
    private readonly StartedMod _started;

    public ModTests(StartedMod started)
    {
        _started = started;
    }

    [Fact]
    public void StartPatchesAllEighteenCoroutines()
    {
        // 18 is the count of public coroutines across the seven game controllers: 2 + 1 + 1 + 6 +
        // 5 + 1 + 2, the boss coroutine included.
        Assert.Contains("Instant Rewards: 18 reward animations sped up (encounter rewards on, boss rewards off, "
            + "end of run on, unlock cards on).", _started.Log);
    }

    // Every coroutine of the controllers yields nothing but a frame and ends within a few frames
    private static void AssertInstant(params Type[] controllers)
    {
        foreach (Type controller in controllers)
        {
            foreach (MethodInfo coroutine in controller.GetMethods(BindingFlags.Public | BindingFlags.Instance
                | BindingFlags.DeclaredOnly))
            {
                // The cast assumes every public declared method of these controllers returns an
                // IEnumerator. Any other return type fails here.
                IEnumerator steps = (IEnumerator)coroutine.Invoke(Activator.CreateInstance(controller), null);
                int frames = 0;
                while (steps.MoveNext())
                {
                    // A non-null Current means a WaitForSeconds or WaitForSecondsRealtime was
                    // still yielded.
                    Assert.Null(steps.Current);
                    frames++;
                }
                // Four frames is far below the unpatched counts. For example,
                // RewardsController.FadeIn adds 1/60 per frame until it reaches 0.5, which takes
                // about 30 frames.
                Assert.True(frames <= 4, controller.Name + "." + coroutine.Name + " took " + frames + " frames");
            }
        }
    }

    [Fact]
    public void EncounterRewardsAreInstant()
    {
        AssertInstant(typeof(RewardsController), typeof(EncounterController));
    }

    [Fact]
    public void EndOfRunScreenIsInstant()
    {
        AssertInstant(typeof(EndGameCanvasController), typeof(EndPuzzleCanvasController),
            typeof(PlayerCharacterController));
    }

    [Fact]
    public void UnlockCardsAreInstant()
    {
        AssertInstant(typeof(UnlocksBannerController));
    }

    [Fact]
    public void BossRewardsSavedAsOffKeepTheirWait()
    {
        // The fixture saved BossRewards as off, so this coroutine should keep its single 1.5
        // second wait and then end.
        IEnumerator steps = new BossRewardController().DelayAndMoveScene();
        Assert.True(steps.MoveNext());
        Assert.Equal(1.5f, ((WaitForSeconds)steps.Current).Seconds);
        Assert.False(steps.MoveNext());
    }

    // An off switch, or a category with no switch, hands out the real waits and deltas
    [Fact]
    public void OffOrUnknownSwitchKeepsRealWaitsAndDeltas()
    {
        Type mod = _started.Mod.GetType();
        // Reflection is needed because the mod's type is only known at run time. Getting back the
        // engine's own values, 0.5 here and 1/60 below, shows the value was passed through
        // unchanged.
        Assert.Equal(0.5f, ((WaitForSecondsRealtime)mod.GetMethod("WaitRealtime").Invoke(null,
            new object[] { 0.5f, 1 })).Seconds);
        Assert.Equal(Time.deltaTime, (float)mod.GetMethod("Delta").Invoke(null, new object[] { 1 }));
        Assert.Equal(Time.unscaledDeltaTime, (float)mod.GetMethod("UnscaledDelta").Invoke(null, new object[] { 4 }));
    }

    [Fact]
    public void ChangedGameReportsTheMissingCoroutine()
    {
        // Patch is private and is called again after startup with a method name RewardsController
        // does not declare. Its return value is the number of methods patched.
        MethodInfo patch = _started.Mod.GetType().GetMethod("Patch", BindingFlags.NonPublic | BindingFlags.Instance);
        // Starting at 1 means that reading 0 afterwards proves Patch actually returned 0.
        int patched = 1;
        string log = StartedMod.Capture(delegate
        {
            patched = (int)patch.Invoke(_started.Mod, new object[] { typeof(RewardsController), 0,
                new string[] { "CountUpGold" } });
        });
        Assert.Equal(0, patched);
        Assert.Contains("Instant Rewards: RewardsController.CountUpGold wasn't found (the game may have changed).", log);
    }
}
