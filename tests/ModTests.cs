/*
 * The mod is started once for the whole run through the loader stand-in, as the start does: its
 * patches and the console belong to the whole test process, so every test is in one collection.
 */
using System;
using System.IO;
using System.Reflection;
using MelonLoader;
using Xunit;

public class StartedMod
{
    public readonly MelonMod Mod;
    public readonly string Log;

    public StartedMod()
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        Mod = MelonMod.Load(Assembly.Load("InstantRewards"));
        Console.SetOut(console);
        Log = log.ToString();
    }
}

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
        Assert.Contains("Instant Rewards: 18 reward animations sped up (encounter rewards on, boss rewards on, "
            + "end of run on, unlock cards on).", _started.Log);
    }
}
