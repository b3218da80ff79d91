/*
 * Registers four on/off switches with MelonLoader and uses Harmony to rewrite the MoveNext of
 * chosen coroutine state machines on several game controllers. OnInitializeMelon creates the
 * switches first, then calls Patch for each controller; Patch finds the nested state classes,
 * records each MoveNext's category in _category and attaches Transpile. Transpile looks that
 * category up and swaps every WaitForSeconds or WaitForSecondsRealtime construction, and every
 * Time.deltaTime or unscaledDeltaTime read, for a pushed category constant plus a call to Wait,
 * WaitRealtime, Delta or UnscaledDelta. Those helpers check the switch on every call and fall back
 * to the real wait or delta when it is off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(InstantRewards.InstantRewardsMod), "Instant Rewards", "1.0.0", null)]

namespace InstantRewards
{
    /*
     * The result screens play their animations through coroutines that wait with WaitForSeconds /
     * WaitForSecondsRealtime and count down with Time.deltaTime / Time.unscaledDeltaTime.
     * Instant Rewards rewrites those coroutines with a Harmony transpiler: every such wait or time delta
     * the screen's own code uses gets swapped for a helper that, while that screen's switch is on, hands
     * out no wait at all or a huge "time delta" instead. An enormous delta pushes the countdown loops
     * straight past their end, so the screen appears fully shown at once. The switch is read each time a
     * rewritten call runs, so changing it needs no restart.
     *
     * The four switches are in MelonPreferences under "Instant Rewards":
     *
     *   - EncounterRewards:    the rewards panel after an encounter appears with everything on it.
     *                          (RewardsController.BringInRewards / .FadeIn, and
     *                          EncounterController.TryGoToNextGrid.)
     *   - BossRewards:         the pause after choosing a boss reward upgrade is gone.
     *                          (BossRewardController.DelayAndMoveScene.)
     *   - EndOfRunScreen:      the victory / defeat screen and the run stats show straight away.
     *                          (EndGameCanvasController, EndPuzzleCanvasController, and
     *                          PlayerCharacterController.VictoryCoroutine.)
     *   - UnlockCards:         unlocked items / characters / challenges show straight away.
     *                          (UnlocksBannerController.Populate / .ShowUnlockCard.)
     *
     * The state machines are found by looking for the compiler-made <Name>d__ classes inside each
     * controller, so this does not depend on their exact generated names.
     */
    public class InstantRewardsMod : MelonMod
    {
        /// <summary>
        /// Each category value also indexes _on, so the values must stay within 0..3 to fit the
        /// array's length of 4.
        /// </summary>
        //The four switches - also the per-method categories handed to the rewritten waits / deltas below
        private const int Encounter = 0;   //RewardsController, EncounterController
        private const int Boss = 1;        //BossRewardController
        private const int EndOfRun = 2;    //EndGameCanvasController / EndPuzzleCanvasController, end-of-run boss
        private const int Unlocks = 3;     //UnlocksBannerController

        //One switch per category
        private static MelonPreferences_Entry<bool>[] _on = new MelonPreferences_Entry<bool>[4];

        //Which category each rewritten state machine belongs to (written before Harmony patches, read by
        //the transpiler)
        private static readonly Dictionary<MethodBase, int> _category = new Dictionary<MethodBase, int>();

        /// <summary>
        /// The switches are created before any patching, so OnOff and the rewritten helpers find
        /// non-null entries.
        /// </summary>
        public override void OnInitializeMelon()
        {
            MelonPreferences_Category cat = MelonPreferences.CreateCategory("InstantRewards", "Instant Rewards");
            // Every entry defaults to true, so all four screen types are sped up until the player
            // turns one off.
            _on[Encounter] = cat.CreateEntry("EncounterRewards", true, "Instant Encounter Rewards",
                "The rewards panel after you clear an encounter appears with everything already on it.");
            _on[Boss] = cat.CreateEntry("BossRewards", true, "Instant Boss Rewards",
                "No pause after picking your boss reward upgrade.");
            _on[EndOfRun] = cat.CreateEntry("EndOfRunScreen", true, "Instant End-of-Run Screen",
                "The victory or defeat screen and run stats show straight away.");
            _on[Unlocks] = cat.CreateEntry("UnlockCards", true, "Instant Unlock Cards",
                "Unlocked items, characters and challenges show straight away.");

            // n adds up the counts from each Patch call; a name that matches several state classes
            // adds one for each class.
            int n = 0;
            n += Patch(typeof(RewardsController), Encounter, "BringInRewards", "FadeIn");
            n += Patch(typeof(EncounterController), Encounter, "TryGoToNextGrid");
            n += Patch(typeof(BossRewardController), Boss, "DelayAndMoveScene");
            // Populate and FadeIn also appear on other controllers, but each Patch call searches
            // only that owner's nested types, so the shared names don't collide.
            n += Patch(typeof(EndGameCanvasController), EndOfRun, "Populate", "BossPopulateAndAnimate",
                "IntroVictoryOrDefeat", "IntroLetter", "StretchInElementVertical", "FadeIn");
            n += Patch(typeof(EndPuzzleCanvasController), EndOfRun, "Populate", "IntroVictoryOrDefeat",
                "IntroLetter", "StretchInElementVertical", "FadeIn");
            n += Patch(typeof(PlayerCharacterController), EndOfRun, "VictoryCoroutine");
            n += Patch(typeof(UnlocksBannerController), Unlocks, "Populate", "ShowUnlockCard");

            // The summary reads the current values, which include any setting the player saved
            // earlier.
            LoggerInstance.Msg("Instant Rewards: " + n + " reward animations sped up (encounter rewards "
                + OnOff(Encounter) + ", boss rewards " + OnOff(Boss) + ", end of run " + OnOff(EndOfRun)
                + ", unlock cards " + OnOff(Unlocks) + ").");
        }

        private static string OnOff(int category)
        {
            return _on[category].Value ? "on" : "off";
        }

        /*
         * Patches the state-machine MoveNext of the named IEnumerator methods of one controller.
         * Every compiler state class whose name starts with a given method name is patched; any name
         * that never matched a state class is reported. Returns the number of state machines patched.
         */
        private int Patch(Type owner, int category, params string[] methods)
        {
            int patched = 0;
            // Only types nested directly in the owner are searched, and that is where a
            // coroutine's compiler-made state class sits.
            Type[] nested = owner.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic);
            foreach (string method in methods)
            {
                bool found = false;
                foreach (Type stateClass in nested)
                {
                    // The prefix keeps the closing '>' right after the name, so "<FadeIn>d__12"
                    // matches FadeIn while "<FadeInFast>d__3" does not.
                    if (!stateClass.Name.StartsWith("<" + method + ">d__", StringComparison.Ordinal)) continue;
                    MethodInfo moveNext = stateClass.GetMethod("MoveNext",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    // A matching class without a MoveNext is skipped and doesn't count as found.
                    if (moveNext == null) continue;
                    try
                    {
                        // Harmony runs the transpiler inside the Patch call, so the category must
                        // be stored first; otherwise Transpile would fall back to Encounter.
                        _category[moveNext] = category;
                        // The transpiler is looked up by its name, so renaming Transpile means
                        // changing this string too.
                        HarmonyInstance.Patch(moveNext, transpiler: new HarmonyMethod(
                            typeof(InstantRewardsMod).GetMethod("Transpile", BindingFlags.Static | BindingFlags.NonPublic)));
                        patched++;
                        found = true;
                    }
                    catch (Exception e)
                    {
                        // A failed patch is logged and the loop goes on to the next state class,
                        // so the other methods are still patched.
                        LoggerInstance.Warning("Instant Rewards: couldn't speed up " + owner.Name + "." + method
                            + ": " + e.Message);
                    }
                }
                // Reported once per method name when none of its state classes was patched.
                if (!found)
                    LoggerInstance.Warning("Instant Rewards: " + owner.Name + "." + method
                        + " wasn't found (the game may have changed).");
            }
            return patched;
        }

        /* ---------- transpiler ---------- */

        private static IEnumerable<CodeInstruction> Transpile(IEnumerable<CodeInstruction> instructions,
                                                              MethodBase original)
        {
            int cat;
            // Harmony passes the method being rewritten as original; a method with no recorded
            // entry is treated as Encounter.
            if (!_category.TryGetValue(original, out cat)) cat = Encounter;

            // The helpers are found by name with Public | Static, so they must stay public static
            // methods with these names.
            MethodInfo wait = typeof(InstantRewardsMod).GetMethod("Wait", BindingFlags.Static | BindingFlags.Public);
            MethodInfo waitRt = typeof(InstantRewardsMod).GetMethod("WaitRealtime",
                BindingFlags.Static | BindingFlags.Public);
            MethodInfo delta = typeof(InstantRewardsMod).GetMethod("Delta", BindingFlags.Static | BindingFlags.Public);
            MethodInfo udelta = typeof(InstantRewardsMod).GetMethod("UnscaledDelta",
                BindingFlags.Static | BindingFlags.Public);

            foreach (CodeInstruction ins in instructions)
            {
                MethodInfo replace = null;
                // Only the one-argument constructors are replaced. The seconds value is already on
                // the stack, so the pushed category becomes the helper's second argument.
                if (ins.opcode == OpCodes.Newobj && ins.operand is ConstructorInfo)
                {
                    ConstructorInfo ctor = (ConstructorInfo)ins.operand;
                    // For example, new WaitForSeconds(0.5f) becomes ldc.i4 cat followed by call
                    // Wait, so Wait(0.5f, cat) runs in its place.
                    if (ctor.DeclaringType == typeof(WaitForSeconds) && ctor.GetParameters().Length == 1)
                        replace = wait;
                    else if (ctor.DeclaringType == typeof(WaitForSecondsRealtime)
                        && ctor.GetParameters().Length == 1)
                        replace = waitRt;
                }
                else if ((ins.opcode == OpCodes.Call || ins.opcode == OpCodes.Callvirt)
                    && ins.operand is MethodInfo)
                {
                    MethodInfo m = (MethodInfo)ins.operand;
                    // Reading Time.deltaTime compiles to a call of its getter get_deltaTime. The
                    // replacement Delta(cat) takes no float, so nothing extra is left on the
                    // stack.
                    if (m.DeclaringType == typeof(Time) && m.Name == "get_deltaTime") replace = delta;
                    else if (m.DeclaringType == typeof(Time) && m.Name == "get_unscaledDeltaTime")
                        replace = udelta;
                }

                // All other instructions pass through unchanged.
                if (replace == null)
                {
                    yield return ins;
                    continue;
                }

                // push the category, then call the replacement helper
                CodeInstruction push = new CodeInstruction(OpCodes.Ldc_I4, cat);
                push.labels.AddRange(ins.labels);   // keep any branch targets on the original first push
                // Exception block markers move with the labels, so try/finally boundaries that
                // started at the replaced instruction stay where they were.
                push.blocks.AddRange(ins.blocks);
                yield return push;
                // The original newobj or call is never yielded; this helper call takes its place
                // in full.
                yield return new CodeInstruction(OpCodes.Call, replace);
            }
        }

        /* ---------- the rewritten calls ---------- */

        private static bool On(int category)
        {
            // The range and null checks make an unknown category, or a call made before the
            // entries exist, behave as off, so the original wait or delta is used.
            return category >= 0 && category < _on.Length && _on[category] != null && _on[category].Value;
        }

        // WaitForSeconds replaced by no wait at all while the switch is on
        public static object Wait(float seconds, int category)
        {
            // A Unity coroutine that yields null resumes on the next frame, so the wait shrinks to
            // one frame. When the switch is off, the original wait is built with the same seconds.
            return On(category) ? null : new WaitForSeconds(seconds);
        }

        /// <summary>
        /// Same rule as Wait, for waits that count real time instead of scaled time.
        /// </summary>
        public static object WaitRealtime(float seconds, int category)
        {
            return On(category) ? null : new WaitForSecondsRealtime(seconds);
        }

        // A huge "time delta", so anything counted down from deltaTime lands on (or clamps to) its end in one go
        public static float Delta(int category)
        {
            // For example, a fade that adds delta to elapsed until it passes 0.5 seconds jumps to
            // 1000 on its first step and leaves the loop at once.
            return On(category) ? 1000f : Time.deltaTime;
        }

        public static float UnscaledDelta(int category)
        {
            // This returns the same 1000 as Delta, so countdowns based on unscaled time also
            // finish in one step when timeScale is zero.
            return On(category) ? 1000f : Time.unscaledDeltaTime;
        }
    }
}
