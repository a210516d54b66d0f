// The host's part: what BepInEx and R.E.P.O. would do, played over the real Blackbox plug-in and the stand-ins
// in stubs/. One short run: a level with valuables, damage and extraction, then the shop.
// `dotnet run --project example` plays it in single player; with `multiplayer`, as the master client.
using System;
using System.Linq;
using Photon.Pun;
using UnityEngine;

bool multiplayer = args.Contains("multiplayer");
GameManager.gameMode = multiplayer ? 1 : 0;
PhotonNetwork.IsMasterClient = true;

// BepInEx's chainloader puts the plug-in on a GameObject
var plugin = new GameObject("BepInEx_Manager").AddComponent<Blackbox.Blackbox>();

// a run level with a CCTV, generated
RunManager run = RunManager.instance;
run.levels.Add(new Level { name = "Level - Manor" });
run.UpdateLevel("Level - Manor", 0, false);
new GameObject("cctv").transform.position = new Vector3(12, 3, -7);
new LevelGenerator().GenerateDone();
Console.WriteLine($"Level monitor stands at {plugin.itemDmgMonitorScriptLevel.transform.position}, beside the CCTV");

PlayerAvatar alice = Spawn.Player("Alice", new Vector3(0, 0, 0)), bob = Spawn.Player("Bob", new Vector3(30, 0, 0));
PlayerAvatar.instance = alice;

var vase = Spawn.Valuable("Vase", 4000);
var clock = Spawn.Valuable("Clock", 2500);
var radio = Spawn.Valuable("Radio", 1200);
var piano = Spawn.Valuable("Piano", 9000);

// Alice and Bob carry the vase together, Bob alone the clock and the radio
vase.physGrabObject.playerGrabbing.AddRange([alice.physGrabber, bob.physGrabber]);
vase.BreakRPC(800, new Vector3(0, 0, 0), 1, true);
clock.physGrabObject.lastPlayerGrabbing = bob;
clock.BreakRPC(300, new Vector3(0, 0, 0), 1, true);
radio.physGrabObject.playerGrabbing.Add(bob.physGrabber);
radio.BreakRPC(1100, new Vector3(0, 0, 0), 2, true); // under 15%: it breaks and is destroyed
Console.WriteLine("\n--- level monitor ---\n" + plugin.itemDmgMonitorScriptLevel.textObj.text + "\n");

vase.valuableObject.DiscoverRPC();
clock.valuableObject.DiscoverRPC();
piano.valuableObject.DiscoverRPC();
vase.physGrabObject.DestroyPhysGrabObjectRPC();
clock.physGrabObject.DestroyPhysGrabObjectRPC();

// a Huntsman's hurt collider hits Alice; an Upscream launches Bob, who crashes
var bite = new GameObject("Hurt Collider").AddComponent<HurtCollider>();
bite.enemyHost = Spawn.Enemy("Huntsman");
bite.playerDamage = 25;
bite.PlayerHurt(alice);
var upscream = new GameObject("Upscream Anim").AddComponent<EnemyUpscreamAnim>();
upscream.enemy = Spawn.Enemy("Upscream");
upscream.controller = upscream.gameObject.AddComponent<EnemyUpscream>();
upscream.controller.targetPlayer = bob;
upscream.AttackImpulse();
bob.tumble.BreakImpact();

// one HUD frame in the truck while the extraction point is active
RoundDirector.instance.extractionPointActive = true;
RoundDirector.instance.currentHaul = 6500;
RoundDirector.instance.haulGoal = 6000;
alice.RoomVolumeCheck.inTruck = true;
var haul = new HaulUI();
haul.Update();
Console.WriteLine("\n--- HUD ---\n" + haul.Text.text + "\n");

// the truck leaves for the shop
new TruckScreenText().GotoNextLevel();
EngineLoop.LoadScene();
new GameObject("Shop Manager").AddComponent<ShopManager>().ShopInitialize();
Console.WriteLine("\n--- shop monitor ---\n" + plugin.itemDmgMonitorScriptShop.textObj.text + "\n");
if (multiplayer)
{
    // the game's frames: the shop refresh runs every 4 seconds until the run leaves the shop
    for (int frame = 0; frame < 50; frame++) EngineLoop.Frame(0.1f);
    Console.WriteLine("\n--- shop monitor, 5 seconds later ---\n" + plugin.itemDmgMonitorScriptShop.textObj.text + "\n");
    run.LeaveToMainMenu();
    EngineLoop.Frame(4f);
}
else
{
    // single player has no timed refresh: one refresh, as the coroutine would do it
    plugin.updateShopMonitor();
    Console.WriteLine("\n--- shop monitor, refreshed ---\n" + plugin.itemDmgMonitorScriptShop.textObj.text + "\n");
}
