/*
 * xUnit tests drive the Blackbox plug-in through the stubbed game the way its host would. Host's
 * static constructor loads the plug-in once and captures console output as the log. Host.Enter
 * resets the game's singletons and enters a fresh run level before each test. Tests then spawn
 * players, valuables and enemies, call the patched game methods, and assert on the tracker, the
 * plug-in's strings, the monitor texts and the log. Parallel runs are off because every test
 * shares the one plug-in, the static singletons and Console.Out.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using Blackbox;
using Photon.Pun;
using UnityEngine;
using Xunit;
using static Blackbox.ValuableEventTracker.PlayerDamageEvent;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BlackboxTests;

/// <summary>The host: BepInEx loads the plug-in once per run; each test enters a new run level.</summary>
static class Host
{
    public static readonly StringWriter Log = new();
    public static readonly Blackbox.Blackbox Plugin;
    public static ValuableEventTracker Tracker => Plugin.valueEventTracker;

    static Host()
    {
        // The console must be redirected before the plug-in is created, or its load message, which
        // the first test asserts, would not reach Log.
        Console.SetOut(Log);
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Blackbox.Blackbox>();
    }

    public static void Enter(bool multiplayer = false, bool master = true)
    {
        EngineLoop.LoadScene();
        GameManager.gameMode = multiplayer ? 1 : 0;
        PhotonNetwork.IsMasterClient = master;
        // New singletons keep players, spawned enemies (and so enemy indices) and haul values from
        // leaking between tests.
        GameDirector.instance = new GameDirector();
        EnemyDirector.instance = new EnemyDirector();
        RoundDirector.instance = new RoundDirector();
        RunManager.instance = new RunManager();
        RunManager.instance.levels.Add(new Level { name = "Level - Manor" });
        // Entering Manor through the patched UpdateLevel is what resets the tracker's stats
        // between tests, as the lifecycle test shows.
        RunManager.instance.UpdateLevel("Level - Manor", 0, false);
    }

    /// <summary>A valuable damaged by a player who held it last.</summary>
    public static PhysGrabObjectImpactDetector Damaged(string name, int value, string player, int damage)
    {
        PhysGrabObjectImpactDetector valuable = Spawn.Valuable(name, value);
        // The player is only the last grabber, with nobody grabbing, so the damage goes to him.
        // Damaged("Clock", 1000, "Bob", 100) leaves the clock at 900, above the 150 break line.
        valuable.physGrabObject.lastPlayerGrabbing = Spawn.Player(player, default);
        valuable.BreakRPC(damage, default, 1, true);
        return valuable;
    }

    /// <summary>
    /// The non-greedy match strips each rich-text tag alone, so "&lt;color=#FFFFFF&gt;$0" becomes
    /// "$0".
    /// </summary>
    public static string Plain(string text) => Regex.Replace(text, "<.*?>", "");

    public static (string, string, EntityDamagedType, int)[] DamageEvents() =>
        Tracker.playerDamageEvents.Select(e => (e.playerDamaged, e.damageSourceEntityName, e.entityType, e.damageDone)).ToArray();
}

public class PluginTests
{
    [Fact]
    public void Load_ReadsTheBundle_RegistersThePrefabs_BindsTheConfig_AndPatches_OrWithoutTheBundlePatchesNothing()
    {
        Host.Enter();
        Assert.Contains("[Info   :  Blackbox] Talriria.Blackbox v1.0.0 has loaded!", Host.Log.ToString());
        Assert.NotNull(PhotonNetwork.Instantiate("DamageCanvasMultiplayer", default, Quaternion.identity));
        Assert.NotNull(PhotonNetwork.Instantiate("DamageCanvasMultiplayerShop", default, Quaternion.identity));
        Assert.Contains("DisplayRemainingValue = True", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", "Talriria.Blackbox.cfg")));
        // The plug-in's patch count is fixed at 17 here, so adding or removing a patch changes
        // this assertion.
        Assert.Equal(17, Host.Plugin.Harmony.GetPatchedMethods().Count());

        string bundle = Path.Combine(AppContext.BaseDirectory, "mydamagecanvasbundle");
        // The bundle is renamed, not deleted, and the finally block puts it back for later tests.
        File.Move(bundle, bundle + ".away");
        try
        {
            Blackbox.Blackbox bare = new GameObject("Another").AddComponent<Blackbox.Blackbox>();
            Assert.Contains("[Error  :  Blackbox] Assetbundle required for Talriria.Blackbox not found!", Host.Log.ToString());
            Assert.Null(bare.Harmony);
        }
        finally
        {
            File.Move(bundle + ".away", bundle);
            // Creating the bare plug-in replaced the static Instance, which the patches read, so
            // it is set back or later tests would record into the bare one's tracker.
            typeof(Blackbox.Blackbox).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Host.Plugin);
        }
    }

    [Fact]
    public void Spawned_ValuablesAreCountedWithTheirValue_OnTheMasterAndOnAClient_SurplusOnlyInTheValueLeft()
    {
        Host.Enter();
        Spawn.Valuable("Vase", 1000);
        Spawn.Valuable("surplus", 300);
        GameManager.gameMode = 1;
        PhotonNetwork.IsMasterClient = false;
        // On a client the spawn skips DollarValueSetLogic, so the clock gets its 500 only through
        // the RPC.
        Spawn.Valuable("Clock", 0).valuableObject.DollarValueSetRPC(500);
        // There are 3 items. Spawned value is 1000 + 500 = 1500, leaving out the surplus. Value
        // left is 1000 + 300 + 500 = 1800, including it.
        Assert.Equal((3, 1500f, 1800f), (Host.Tracker.totalNumItems, Host.Tracker.totalValueSpawnedOnMap, Host.Tracker.totalValueLeftOnMap));
    }

    [Fact]
    public void Damage_IsSplitAmongGrabbers_ElseLastGrabber_ElseUnknown_AndUnder15PercentBreaksTheValuable()
    {
        Host.Enter();
        PlayerAvatar alice = Spawn.Player("Alice", default), bob = Spawn.Player("Bob", default);
        PhysGrabObjectImpactDetector vase = Spawn.Valuable("Vase", 1000), radio = Spawn.Valuable("Radio", 1000);
        vase.physGrabObject.playerGrabbing.AddRange([alice.physGrabber, bob.physGrabber]);
        vase.BreakRPC(300, default, 1, true);
        // With _loseValue false, BreakRPC returns at once, so this 500 is recorded nowhere.
        vase.BreakRPC(500, default, 1, false);
        Host.Damaged("Clock", 1000, "Bob", 100);
        // Nobody grabbed the lamp and there was no last grabber, so its 40 goes to Unknown.
        Spawn.Valuable("Lamp", 1000).BreakRPC(40, default, 1, true);
        radio.physGrabObject.playerGrabbing.Add(alice.physGrabber);
        radio.BreakRPC(200, default, 1, true);
        // The radio's 200 + 700 leaves 100, under 15% of 1000, so it breaks. The detail then shows
        // the full 1,000 as lost.
        radio.BreakRPC(700, default, 1, true);

        // Alice has 150 from the shared vase plus 1,000 from the radio, giving 1,150. Bob has 150
        // plus the clock's 100, giving 250. Players are listed with the most damage first.
        Assert.Equal("Alice -$1,150\nBob -$250\nUnknown -$40\n", Host.Plain(Host.Plugin.ItemDamageStringShort));
        Assert.Contains("Radio -$1,000 - DESTROYED", Host.Plain(Host.Plugin.ItemDamageStringDetailed["Alice"]));
        Assert.DoesNotContain("DESTROYED", Host.Plugin.ItemDamageStringDetailed["Bob"]);
    }

    [Fact]
    public void LevelMonitor_StandsAtThePrefabsOffsetFromTheCctv_AndShowsEachPlayersDamageMostFirst()
    {
        Host.Enter();
        new GameObject("cctv").transform.position = new Vector3(10, 2, 0);
        new LevelGenerator().GenerateDone();
        MonitorTest monitor = Host.Plugin.itemDmgMonitorScriptLevel;
        // The monitor stands at the CCTV position plus (0, 0.9, -0.6).
        Assert.Equal("(10.00, 2.90, -0.60)", monitor.transform.position.ToString());
        Assert.Equal("DAMAGE DONE TO ITEMS:\n\n", monitor.textObj.text);
        Host.Damaged("Clock", 1000, "Bob", 100);
        Host.Damaged("Vase", 1000, "Alice", 300);
        // Alice's 300 comes before Bob's 100 although Bob did damage first, and the names are
        // upper-cased.
        Assert.Equal("DAMAGE DONE TO ITEMS:\n\nALICE -$300\nBOB -$100\n", Host.Plain(monitor.textObj.text));

        Host.Enter();
        new LevelGenerator().GenerateDone();
        // After the second Enter no cctv is found, so the monitor falls back to the origin plus
        // the same offset.
        Assert.Contains("[Warning:  Blackbox] Couldnt find CCTV object", Host.Log.ToString());
        Assert.Equal("(0.00, 0.90, -0.60)", Host.Plugin.itemDmgMonitorScriptLevel.transform.position.ToString());
    }

    [Fact]
    public void DestroyedValuables_CountAsExtractedAt15PercentOrMore_ElseAsDestroyed_AndDiscoveriesAreCounted()
    {
        Host.Enter();
        PhysGrabObjectImpactDetector vase = Spawn.Valuable("Vase", 1000);
        // 1000 - 850 leaves 150, exactly 15%, which is not under the line, so the vase survives
        // and its removal counts as extracted at 150.
        vase.BreakRPC(850, default, 1, true);
        vase.valuableObject.DiscoverRPC();
        vase.physGrabObject.DestroyPhysGrabObjectRPC();
        // 2000 - 1750 leaves 250, under 300, so the clock breaks and counts as destroyed. Both
        // valuables are then gone from levelItems.
        Spawn.Valuable("Clock", 2000).BreakRPC(1750, default, 1, true);
        ValuableEventTracker t = Host.Tracker;
        Assert.Equal((1, 150f, 1, 1, 0), (t.totalNumItemsExtracted, t.totalValueExtracted, t.itemsDestroyed, t.itemsDiscovered, t.levelItems.Count));
    }

    [Fact]
    public void ShopMonitor_ShowsTheRunOverview_AndOnePlayersDetail_EachRefreshTheNext()
    {
        Host.Enter();
        PhysGrabObjectImpactDetector vase = Host.Damaged("Vase", 1000, "Alice", 100);
        Host.Damaged("Clock", 500, "Bob", 50);
        vase.valuableObject.DiscoverRPC();
        vase.physGrabObject.DestroyPhysGrabObjectRPC();
        new TruckScreenText().GotoNextLevel();
        EngineLoop.LoadScene();
        new GameObject("Shop").AddComponent<ShopManager>().ShopInitialize();
        // 900 of the vase is extracted. The clock's 450 is not. Lost is 100 + 50 = 150. The first
        // shop screen shows Alice's detail.
        Assert.Equal("EXTRACTED $900(1 ITEM(S)) / $1,500(2 ITEM(S))\nLOST $150 IN VALUE WITH 0 ITEM(S) DESTROYED.\n"
            + "DISCOVERED 1 OUT OF 2 ITEM(S).\nALICE:\nTOTAL: -$100\n   VASE -$100\n", Host.Plain(Host.Plugin.itemDmgMonitorScriptShop.textObj.text));
        Host.Plugin.updateShopMonitor();
        // Each refresh moves the detail to the next player, here Bob.
        Assert.EndsWith("BOB:\nTOTAL: -$50\n   CLOCK -$50\n", Host.Plain(Host.Plugin.itemDmgMonitorScriptShop.textObj.text));
    }

    [Fact]
    public void RunLifecycle_TheShopKeepsTheRunsStats_ARunLevelOrTheMainMenuResetsThem()
    {
        Host.Enter();
        Host.Damaged("Vase", 1000, "Alice", 100);
        Spawn.Valuable("Clock", 500);
        new TruckScreenText().GotoNextLevel();
        SemiFunc.StatSetSaveLevel(1);
        ValuableEventTracker t = Host.Tracker;
        Assert.Contains("(2 item(s))\n", Host.Plugin.PostRunStatString);
        // In the shop the run totals stay, while the value left and levelItems are cleared, even
        // for the unextracted clock.
        Assert.Equal((2, 1500f, 100f, 0f, 0), (t.totalNumItems, t.totalValueSpawnedOnMap, t.totalValueLost, t.totalValueLeftOnMap, t.levelItems.Count));

        RunManager.instance.UpdateLevel("Level - Manor", 1, false);
        // Entering a run level clears the totals and the post-run string.
        Assert.Equal((0, 0f, ""), (t.totalNumItems, t.totalValueLost, Host.Plugin.PostRunStatString));
        Spawn.Valuable("Vase", 1000);
        SemiFunc.StatSetSaveLevel(1);
        // A save made in a run level, not the shop, leaves the count at 0 after a spawn.
        Assert.Equal(0, t.totalNumItems);

        Spawn.Valuable("Vase", 1000);
        Host.Plugin.updateShopMonitorFlag = true;
        RunManager.instance.LeaveToMainMenu();
        // The main menu clears the totals and also drops the shop refresh flag.
        Assert.Equal((0, false), (t.totalNumItems, Host.Plugin.updateShopMonitorFlag));
    }

    [Fact]
    public void Hud_AppendsTheValueLeftInTheTruck_UnlessTheConfigFileTurnsItOff()
    {
        Host.Enter();
        Spawn.Valuable("Vase", 12500);
        PlayerAvatar.instance = Spawn.Player("Alice", default);
        RoundDirector.instance.extractionPointActive = true;
        var haul = new HaulUI();
        haul.Update();
        // The value left is appended only while the local player is in the truck, so outside it
        // the HUD keeps the game's own text.
        Assert.Equal("$0 / $0", Host.Plain(haul.Text.text));
        PlayerAvatar.instance.RoomVolumeCheck.inTruck = true;
        haul.Update();
        Assert.Equal("$0 / $0 // $12,500 left", Host.Plain(haul.Text.text));

        string config = Path.GetTempFileName();
        File.WriteAllText(config, "[General]\n# the player turned it off\nDisplayRemainingValue = false\n");
        // Re-initialising the config from a file with the option off makes the next Update skip
        // the suffix. The finally block restores the plug-in's own config for later tests.
        Blackbox.Blackbox.BlackBoxConfig.Initialize(new ConfigFile(config, true));
        try
        {
            haul.Update();
            Assert.Equal("$0 / $0", Host.Plain(haul.Text.text));
        }
        finally
        {
            Blackbox.Blackbox.BlackBoxConfig.Initialize(Host.Plugin.Config);
        }
    }

    [Fact]
    public void Multiplayer_TheMasterSpawnsMonitorsThroughPhoton_AndRefreshesTheShopEvery4Seconds_AClientSpawnsNone()
    {
        Host.Enter(multiplayer: true);
        new LevelGenerator().GenerateDone();
        // On the master the monitor is spawned through PhotonNetwork.Instantiate, so it is found
        // as a clone.
        Assert.Equal("DAMAGE DONE TO ITEMS:\n\n", GameObject.Find("DamageCanvasMultiplayer(Clone)").GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Host.Damaged("Vase", 1000, "Alice", 100);
        Host.Damaged("Clock", 500, "Bob", 50);
        new TruckScreenText().GotoNextLevel();
        EngineLoop.LoadScene();
        new GameObject("Shop").AddComponent<ShopManager>().ShopInitialize();
        TMPro.TextMeshProUGUI screen = GameObject.Find("DamageCanvasMultiplayerShop(Clone)").GetComponentInChildren<TMPro.TextMeshProUGUI>();
        Assert.Contains("BOB:", Host.Plain(screen.text));
        // 3.9 seconds after the shop opens the screen still shows Bob. After 0.2 more, past 4
        // seconds, it shows Alice.
        EngineLoop.Frame(3.9f);
        Assert.Contains("BOB:", Host.Plain(screen.text));
        EngineLoop.Frame(0.2f);
        Assert.Contains("ALICE:", Host.Plain(screen.text));
        RunManager.instance.LeaveToMainMenu();
        // After leaving to the main menu a further 4 seconds leave the text unchanged, so the
        // refresh has stopped.
        EngineLoop.Frame(4f);
        Assert.Contains("ALICE:", Host.Plain(screen.text));

        Host.Enter(multiplayer: true, master: false);
        new LevelGenerator().GenerateDone();
        // A non-master client spawns no level monitor.
        Assert.Null(GameObject.Find("DamageCanvasMultiplayer(Clone)"));
    }
}

public class PlayerDamageTests
{
    readonly PlayerAvatar alice;

    /// <summary>
    /// xUnit builds a new instance per test, so each test gets a fresh run and its own Alice at the
    /// origin.
    /// </summary>
    public PlayerDamageTests()
    {
        Host.Enter();
        alice = Spawn.Player("Alice", default);
    }

    [Fact]
    public void AnUpscreamsLaunch_RecordsTheCrashAsItsTumbleHit()
    {
        EnemyUpscreamAnim upscream = new GameObject("Upscream").AddComponent<EnemyUpscreamAnim>();
        upscream.enemy = Spawn.Enemy("Upscream");
        upscream.controller = upscream.gameObject.AddComponent<EnemyUpscream>();
        upscream.controller.targetPlayer = alice;
        upscream.AttackImpulse();
        alice.tumble.BreakImpact();
        // The 10 damage comes from the stub's ImpactHurtSet(3f, 10) in AttackImpulse.
        Assert.Equal([("Alice", "Upscream", EntityDamagedType.TumbleHit, 10)], Host.DamageEvents());
    }

    [Fact]
    public void AFloatersSmash_RecordsTheCrashAsItsTumbleHit()
    {
        FloaterAttackLogic floater = new GameObject("Floater").AddComponent<FloaterAttackLogic>();
        floater.controller = floater.gameObject.AddComponent<EnemyFloater>();
        floater.controller.enemy = Spawn.Enemy("Mentalist");
        floater.PlayerTumble(alice);
        // The stubbed PlayerTumble only starts the tumble, so the test sets the smash's hurt
        // itself.
        alice.tumble.ImpactHurtSet(2f, 50);
        alice.tumble.BreakImpact();
        Assert.Equal([("Alice", "Mentalist", EntityDamagedType.TumbleHit, 50)], Host.DamageEvents());
    }

    [Fact]
    public void ABangsBlast_RecordsTheBangForThePlayersInItsReachOnly()
    {
        PlayerAvatar far = Spawn.Player("Bob", new Vector3(20, 0, 0));
        EnemyBang bang = new GameObject("Bang").AddComponent<EnemyBang>();
        bang.enemy = Spawn.Enemy("Bang");
        bang.ExplodeRPC();
        far.playerHealth.Hurt(5, false);
        // Alice, at the origin with the Bang, takes the blast's 50 as a TumbleHit from "Bang". Bob
        // at 20 units gets no source, so his later 5 is Unknown.
        Assert.Equal([("Alice", "Bang", EntityDamagedType.TumbleHit, 50), ("Bob", "Unknown", EntityDamagedType.Unknown, 5)], Host.DamageEvents());
    }

    [Fact]
    public void AnEnemysHurtCollider_RecordsThatEnemy_ThenTheCrashThatFollowsOnce_ElseAHurtIsUnknown()
    {
        HurtCollider bite = new GameObject("Hurt Collider").AddComponent<HurtCollider>();
        bite.enemyHost = Spawn.Enemy("Huntsman");
        bite.playerDamage = 25;
        alice.playerHealth.Hurt(5, false);
        bite.PlayerHurt(alice);
        alice.playerHealth.Hurt(20, true);
        alice.playerHealth.Hurt(3, false);
        // The 5 before the bite is Unknown and the bite is an Enemy hit. The crash's 20 uses the
        // stored Huntsman once, and the next 3 is Unknown again.
        Assert.Equal([("Alice", "Unknown", EntityDamagedType.Unknown, 5), ("Alice", "Huntsman", EntityDamagedType.Enemy, 25),
            ("Alice", "Huntsman", EntityDamagedType.TumbleHit, 20), ("Alice", "Unknown", EntityDamagedType.Unknown, 3)], Host.DamageEvents());
    }
}
