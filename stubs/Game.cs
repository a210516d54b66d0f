// Stand-in for R.E.P.O.'s own classes (global namespace), not the game: only the members that Blackbox and its
// host use, each doing the plain thing that its name says. Patched methods are kept out of line for Harmony.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using TMPro;
using UnityEngine;

public static class SemiFunc
{
    static int statSaveLevel;

    public static bool RunIsLevel() => RunManager.instance.levels.Contains(RunManager.instance.levelCurrent);
    public static bool RunIsShop() => RunManager.instance.levelCurrent == RunManager.instance.levelShop;
    public static bool IsMultiplayer() => GameManager.Multiplayer();
    public static bool IsMasterClientOrSingleplayer() => !GameManager.Multiplayer() || PhotonNetwork.IsMasterClient;
    public static string DollarGetString(int value) => value.ToString("#,0", CultureInfo.InvariantCulture);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void StatSetSaveLevel(int _level) => statSaveLevel = _level;

    public static int EnemyGetIndex(Enemy _enemy) =>
        _enemy ? EnemyDirector.instance.enemiesSpawned.FindIndex(parent => parent.Enemy == _enemy) : -1;

    public static Enemy EnemyGetFromIndex(int _enemyIndex) =>
        _enemyIndex >= 0 && _enemyIndex < EnemyDirector.instance.enemiesSpawned.Count ? EnemyDirector.instance.enemiesSpawned[_enemyIndex].Enemy : null;

    public static List<PlayerAvatar> PlayerGetAllPlayerAvatarWithinRange(float range, Vector3 position) =>
        GameDirector.instance.PlayerList.Where(p => p && Vector3.Distance(p.transform.position, position) <= range).ToList();
}

public static class GameManager
{
    /// <summary>0: single player, 1: multiplayer.</summary>
    public static int gameMode;
    public static bool Multiplayer() => gameMode == 1;
}

public class Level : ScriptableObject { }

public class RunManager
{
    public static RunManager instance = new();
    public List<Level> levels = new();
    public Level levelShop = new() { name = "Level - Shop" };
    public Level levelMainMenu = new() { name = "Level - Main Menu" };
    public Level levelCurrent;
    public int levelsCompleted;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateLevel(string _levelName, int _levelsCompleted, bool _gameOver)
    {
        levelCurrent = levels.Append(levelShop).First(level => level.name == _levelName);
        levelsCompleted = _levelsCompleted;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LeaveToMainMenu() => levelCurrent = levelMainMenu;
}

public class GameDirector
{
    public static GameDirector instance = new();
    public List<PlayerAvatar> PlayerList = new();
}

public class EnemyDirector
{
    public static EnemyDirector instance = new();
    public List<EnemyParent> enemiesSpawned = new();
}

public class RoundDirector
{
    public static RoundDirector instance = new();
    public bool extractionPointActive;
    public int currentHaul, haulGoal;
}

public class LevelGenerator
{
    public bool Generated;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateDone() => Generated = true;
}

public class ShopManager : MonoBehaviour
{
    public bool shopInitialized;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShopInitialize() => shopInitialized = true;
}

public class TruckScreenText
{
    /// <summary>The truck leaves: the run goes on to the shop.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GotoNextLevel() =>
        RunManager.instance.UpdateLevel(RunManager.instance.levelShop.name, RunManager.instance.levelsCompleted + 1, false);
}

public class HaulUI
{
    public TextMeshProUGUI Text = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() => Text.text = "<color=#FFFFFF>$" + SemiFunc.DollarGetString(RoundDirector.instance.currentHaul)
        + " / <u>$" + SemiFunc.DollarGetString(RoundDirector.instance.haulGoal);
}

public class PlayerAvatar : MonoBehaviour
{
    /// <summary>The local player.</summary>
    public static PlayerAvatar instance;
    public string playerName;
    public PlayerHealth playerHealth;
    public PlayerTumble tumble;
    public PhysGrabber physGrabber;
    public RoomVolumeCheck RoomVolumeCheck;

    private void Awake()
    {
        playerHealth = gameObject.AddComponent<PlayerHealth>();
        tumble = gameObject.AddComponent<PlayerTumble>();
        physGrabber = gameObject.AddComponent<PhysGrabber>();
        RoomVolumeCheck = gameObject.AddComponent<RoomVolumeCheck>();
        playerHealth.playerAvatar = tumble.playerAvatar = physGrabber.playerAvatar = this;
        GameDirector.instance.PlayerList.Add(this);
    }
}

public class RoomVolumeCheck : MonoBehaviour
{
    public bool inTruck;
}

public class PhysGrabber : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
}

public class PlayerHealth : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public int health = 100;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hurt(int damage, bool savingGrace, int enemyIndex = -1) => health = Math.Max(health - damage, 0);
}

public class PlayerTumble : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public bool isTumbling;
    float impactHurtTime;
    int impactHurtDamage;

    /// <summary>The next crash while tumbling, within the time, hurts.</summary>
    public void ImpactHurtSet(float _time, int _damage)
    {
        impactHurtTime = _time;
        impactHurtDamage = _damage;
    }

    public void BreakImpact()
    {
        if (!isTumbling || impactHurtTime <= 0) return;
        impactHurtTime = 0;
        playerAvatar.playerHealth.Hurt(impactHurtDamage, true);
    }
}

public class ValuableObject : MonoBehaviour
{
    public float dollarValueOriginal, dollarValueCurrent;
    /// <summary>The value that the master sets.</summary>
    public int dollarValueOverride;
    public bool discovered;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DollarValueSetLogic() => dollarValueOriginal = dollarValueCurrent = dollarValueOverride;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DollarValueSetRPC(float value) => dollarValueOriginal = dollarValueCurrent = value;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DiscoverRPC() => discovered = true;
}

public class PhysGrabObject : MonoBehaviour
{
    public List<PhysGrabber> playerGrabbing = new();
    public PlayerAvatar lastPlayerGrabbing;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DestroyPhysGrabObjectRPC() => Destroy(gameObject);
}

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public ValuableObject valuableObject;
    public PhysGrabObject physGrabObject;

    private void Awake()
    {
        valuableObject = GetComponent<ValuableObject>();
        physGrabObject = GetComponent<PhysGrabObject>();
    }

    /// <summary>Takes the value off; under 15% of its original value the valuable breaks and is destroyed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BreakRPC(float valueLost, Vector3 _contactPoint, int breakLevel, bool _loseValue)
    {
        if (!_loseValue || !valuableObject) return;
        valuableObject.dollarValueCurrent -= valueLost;
        if (valuableObject.dollarValueCurrent < valuableObject.dollarValueOriginal * 0.15f) physGrabObject.DestroyPhysGrabObjectRPC();
    }
}

public class Enemy : MonoBehaviour
{
    public bool HasRigidbody;
    public EnemyRigidbody Rigidbody;
    public EnemyParent EnemyParent;
}

public class EnemyRigidbody : MonoBehaviour
{
    public EnemyParent enemyParent;
}

public class EnemyParent : MonoBehaviour
{
    public string enemyName;
    public Enemy Enemy;
}

public class HurtCollider : MonoBehaviour
{
    public Enemy enemyHost;
    public int playerDamage = 10;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayerHurt(PlayerAvatar _player) => _player.playerHealth.Hurt(playerDamage, true, SemiFunc.EnemyGetIndex(enemyHost));
}

public class EnemyUpscream : MonoBehaviour
{
    public PlayerAvatar targetPlayer;
}

public class EnemyUpscreamAnim : MonoBehaviour
{
    public Enemy enemy;
    public EnemyUpscream controller;

    /// <summary>Launches the target player into a tumble whose crash hurts.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AttackImpulse()
    {
        controller.targetPlayer.tumble.isTumbling = true;
        controller.targetPlayer.tumble.ImpactHurtSet(3f, 10);
    }
}

public class EnemyFloater : MonoBehaviour
{
    public Enemy enemy;
}

public class FloaterAttackLogic : MonoBehaviour
{
    public EnemyFloater controller;

    /// <summary>Lifts a caught player into a tumble; the smash that follows sets ImpactHurtSet(2f, 50).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayerTumble(PlayerAvatar _player) => _player.tumble.isTumbling = true;
}

public class EnemyBang : MonoBehaviour
{
    public Enemy enemy;

    /// <summary>The blast hurts the players within 4 units through a hurt collider that has no enemy host.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExplodeRPC()
    {
        HurtCollider blast = new GameObject("Explosion").AddComponent<HurtCollider>();
        blast.playerDamage = 50;
        foreach (PlayerAvatar player in SemiFunc.PlayerGetAllPlayerAvatarWithinRange(4f, transform.position)) blast.PlayerHurt(player);
    }
}

/// <summary>What the game spawns in a level, played here by its host: players, valuables and enemies.</summary>
public static class Spawn
{
    public static PlayerAvatar Player(string name, Vector3 position)
    {
        var player = new GameObject(name).AddComponent<PlayerAvatar>();
        player.playerName = name;
        player.transform.position = position;
        return player;
    }

    /// <summary>A valuable whose value the master sets; a client waits for DollarValueSetRPC.</summary>
    public static PhysGrabObjectImpactDetector Valuable(string name, int value)
    {
        var item = new GameObject($"Valuable {name}(Clone)");
        item.AddComponent<ValuableObject>().dollarValueOverride = value;
        item.AddComponent<PhysGrabObject>();
        var detector = item.AddComponent<PhysGrabObjectImpactDetector>();
        if (SemiFunc.IsMasterClientOrSingleplayer()) detector.valuableObject.DollarValueSetLogic();
        return detector;
    }

    public static Enemy Enemy(string name)
    {
        var parent = new GameObject(name).AddComponent<EnemyParent>();
        parent.enemyName = name;
        parent.Enemy = parent.gameObject.AddComponent<Enemy>();
        parent.Enemy.EnemyParent = parent;
        EnemyDirector.instance.enemiesSpawned.Add(parent);
        return parent.Enemy;
    }
}
