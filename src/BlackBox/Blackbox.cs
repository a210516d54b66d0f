/*
 * Records how much value valuable items lose during a level, who was holding them when it
 * happened, and how many items were spawned, discovered, extracted or destroyed, then renders
 * these numbers as rich-text strings for in-game monitors. Awake loads the monitor prefabs from an
 * asset bundle beside the plugin, registers them as network prefabs, binds the config and applies
 * the Harmony patches. The patches feed events into the tracker held by the static Instance.
 * updateStrings rebuilds the cached summary strings from that tracker, and updateLevelMonitor and
 * updateShopMonitor push them to MonitorTest components. The shop monitor shows one player's
 * detailed breakdown per refresh and steps through players with currPlayerDisplayed.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Linq;
using UnityEngine;
using REPOLib.Modules;
using System.IO;
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using System.Text;

namespace Blackbox;

[BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
[BepInPlugin("Talriria.Blackbox", "Blackbox", "1.0.0")]
public class Blackbox : BaseUnityPlugin
{
    /// <summary>
    /// The tracker lives for the whole session; resetRunStats empties it in place rather than
    /// replacing it.
    /// </summary>
    public ValuableEventTracker valueEventTracker = new ValuableEventTracker();

    /// <summary>
    /// Cached display text, rebuilt by updateStrings and cleared by resetRunStats. The monitors
    /// read these instead of recomputing them.
    /// </summary>
    public string PostRunStatString = "";
    public string ItemDamageStringShort = "";
    /// <summary>
    /// Keeps the shop refresh coroutine looping; it is cleared when leaving to the main menu or
    /// when a gameplay level starts.
    /// </summary>
    public bool updateShopMonitorFlag = false;
    /// <summary>
    /// Keyed by player name, in the order players first appear in the break events;
    /// currPlayerDisplayed indexes into this order.
    /// </summary>
    public Dictionary<string, string> ItemDamageStringDetailed = new Dictionary<string, string>();

    //current player being displayed on the monitor
    public int currPlayerDisplayed = 0;


    //monitor objects
    public GameObject itemDmgMonitorShop;
    /// <summary>
    /// Prefabs loaded in Awake; they stay null if the bundle is missing, and the spawn patches
    /// check for that.
    /// </summary>
    public GameObject itemDmgMonitorLevel;
    /// <summary>
    /// Set when a monitor instance is spawned in a level or the shop; null until then, so updates
    /// use null-conditional calls.
    /// </summary>
    public MonitorTest itemDmgMonitorScriptLevel;
    public MonitorTest itemDmgMonitorScriptShop;


    /// <summary>
    /// Assigned at the start of Awake; every patch and static helper reaches the plugin through it.
    /// </summary>
    internal new static Blackbox Instance { get; private set; } = null!;
    /// <summary>
    /// Hides the base Logger with a static one so static classes and nested types can log through
    /// this plugin's source.
    /// </summary>
    internal new static ManualLogSource Logger => Instance._logger;
    private ManualLogSource _logger => base.Logger;

    /// <summary>
    /// Created lazily in Patch and kept so that Unpatch can remove the same patches.
    /// </summary>
    internal Harmony? Harmony { get; set; }

    private void Awake()
    {
        // Set before anything else because the Logger property and all later calls go through
        // Instance.
        Instance = this;

        // Prevent the plugin from being deleted

        gameObject.transform.parent = null;
        gameObject.hideFlags = HideFlags.HideAndDontSave;


        // The bundle file must sit in the same folder as the plugin DLL, taken from Info.Location.
        AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(Instance.Info.Location), "mydamagecanvasbundle"));
        if (bundle == null)
        {
            Logger.LogError("Assetbundle required for " + Info.Metadata.GUID + " not found!");
            // Returning here also skips prefab registration and Patch, so the plugin tracks
            // nothing in that case.
            return;
        }
        itemDmgMonitorShop = bundle.LoadAsset<GameObject>("DamageCanvasMultiplayerShop");
        itemDmgMonitorLevel = bundle.LoadAsset<GameObject>("DamageCanvasMultiplayer");
       
        // Registration with REPOLib lets PhotonNetwork.Instantiate find these prefabs by name when
        // the host spawns a monitor.
        NetworkPrefabs.RegisterNetworkPrefab(itemDmgMonitorLevel);
        NetworkPrefabs.RegisterNetworkPrefab(itemDmgMonitorShop);
       
        Patch();
        Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has loaded!");
        
    }


    internal void Patch()
    {
        // The config is bound before patching so the HaulUI postfix reads a bound entry from its
        // first frame.
        BlackBoxConfig.Initialize(Config);

        // ??= reuses an existing Harmony instance if Patch runs again; its id is the plugin GUID.
        Harmony ??= new Harmony(Info.Metadata.GUID);

        // Each PatchAll call applies only the patch methods declared in the given class.
        Harmony.PatchAll(typeof(PhysGrabObjectImpactDetectorPatch));
        Harmony.PatchAll(typeof(PhysGrabObjectPatch));
        Harmony.PatchAll(typeof(ValuableObjectPatch));
        Harmony.PatchAll(typeof(TruckScreenTextPatch));
        Harmony.PatchAll(typeof(ShopManagerPatch));
        Harmony.PatchAll(typeof(RunManagerPatch));
        Harmony.PatchAll(typeof(SemiFuncPatch));
        Harmony.PatchAll(typeof(HaulUIPatch));
        Harmony.PatchAll(typeof(PlayerHealthPatch));
        Harmony.PatchAll(typeof(HurtColliderPatch));

        //Enemy Patches
        Harmony.PatchAll(typeof(EnemyBangPatch));
        Harmony.PatchAll(typeof(EnemyUpscreamAnimPatch));
        Harmony.PatchAll(typeof(FloaterAttackLogicPatch));

        Harmony.PatchAll(typeof(LevelGeneratorPatch));
    }

    internal void Unpatch()
    {
        // Null-conditional, so calling this before Patch has run does nothing.
        Harmony?.UnpatchSelf();
    }


    internal static class BlackBoxConfig
    {
        public static ConfigEntry<bool> DisplayRemainingValue { get; private set; } = null!;



        public static void Initialize(ConfigFile configFile)
        {
            // Binds section "General", key "DisplayRemainingValue", default true; BepInEx writes
            // the default to the config file if the key is absent.
            DisplayRemainingValue = configFile.Bind("General",
                "DisplayRemainingValue",
                true,
                "Display the current value remaining on the map in the top right of the UI when in the truck.");
        }

        /// <summary>
        /// Returns false instead of throwing when Initialize never ran, which happens when Awake
        /// stopped because the bundle was missing.
        /// </summary>
        public static bool shouldDisplayRemainingValue()
        {
            if (DisplayRemainingValue == null)
                return false;
            return DisplayRemainingValue.Value;
        }

      

    }


    /// <summary>
    /// Every recorded hit rebuilds all cached strings at once, so this costs time in proportion to
    /// the number of break events stored so far.
    /// </summary>
    public void addBreakEvent(PhysGrabObjectImpactDetector __instance, float valueLost, bool broken = false)
    {
        valueEventTracker.addBreakEvent(__instance, valueLost, broken);
        updateStrings();
    }

    /// <summary>
    /// The three rebuilds are independent; each reads only the tracker's current state.
    /// </summary>
    public void updateStrings()
    {

        ItemDamageStringShort = valueEventTracker.getStatsByPlayerValueLost();
        ItemDamageStringDetailed = valueEventTracker.getDetailedStatsByValueLost();
        PostRunStatString = this.getPostRunStatString();
    }
  
    /// <summary>
    /// Refreshes the strings first so the level monitor always shows the latest totals; the header
    /// matches the one written when the monitor spawns.
    /// </summary>
    public void updateLevelMonitor()
    {
        Blackbox.Instance.updateStrings();
        string subText = "DAMAGE DONE TO ITEMS:\n\n" + ItemDamageStringShort;
        itemDmgMonitorScriptLevel?.setText(subText.ToUpper(), SemiFunc.IsMultiplayer());
    }



    /// <summary>
    /// Uses the cached PostRunStatString as it stands, without calling updateStrings; it was last
    /// refreshed by a break event or by CompletedExtraction.
    /// </summary>
    public void updateShopMonitor()
    {


        string runOverview = Blackbox.Instance.PostRunStatString;

        string playerStats = Blackbox.Instance.getPlayerSpecificText();

        string completeText = runOverview + playerStats;



      

        itemDmgMonitorScriptShop?.setText(completeText.ToUpper(), SemiFunc.IsMultiplayer());
        // Advances only after rendering, so the next refresh shows the next player.
        switchPlayerOnMonitor();

    }

    /// <summary>
    /// Picks the entry at position currPlayerDisplayed. With three players and currPlayerDisplayed
    /// 2, it returns the third player's name in bold followed by their breakdown. An empty
    /// dictionary or an out-of-range index yields an empty string.
    /// </summary>
    public string getPlayerSpecificText()
    {
        if(Instance.ItemDamageStringDetailed.Count == 0)
            return "";
        if(currPlayerDisplayed >= 0 && currPlayerDisplayed < Instance.ItemDamageStringDetailed.Count)
        {
            
            KeyValuePair<string, string> kvp = Instance.ItemDamageStringDetailed.ElementAt(currPlayerDisplayed);

            string returnString = "<b>" + kvp.Key + "</b>:\n";

            returnString += kvp.Value;

            return returnString;
        }
        else
        {
            return "";
        }
            
    }

    /// <summary>
    /// With fewer than two players the index stays at 0; otherwise it wraps, so with three players
    /// 2 becomes (2+1)%3 = 0.
    /// </summary>
    public void switchPlayerOnMonitor()
    {
        if(Instance.ItemDamageStringDetailed.Count < 2)
        {
            currPlayerDisplayed = 0;
        }
        else
        {
            currPlayerDisplayed = (currPlayerDisplayed + 1) % Instance.ItemDamageStringDetailed.Count;
        }
            

    }

    /// <summary>
    /// Each float total is rounded to whole dollars before formatting, so 1234.6 extracted is shown
    /// as 1235. Extracted and spawned values are green, losses and destroyed counts red,
    /// discoveries gold.
    /// </summary>
    public string getPostRunStatString()
    {
        ValuableEventTracker tracker = valueEventTracker;

        string greenColor = "<color=#008000>";
        string goldColor = "<color=#BA8E23>";
        string redColor = "<color=#FF0000>";
        string closeColor = "</color>";

        // totalNumItems, used as the count for both the spawned value and the discovered count,
        // includes surplus items, while totalValueSpawnedOnMap leaves their value out.
        string totalDollarValueExtracted = SemiFunc.DollarGetString((int) Math.Round(tracker.totalValueExtracted));
        string totalDollarValueSpawned = SemiFunc.DollarGetString((int)Math.Round(tracker.totalValueSpawnedOnMap));
        string totalDollarValueLost = SemiFunc.DollarGetString((int)Math.Round(tracker.totalValueLost));

        string runStatsString = "" +
            $"Extracted {greenColor}${totalDollarValueExtracted}{closeColor}({tracker.totalNumItemsExtracted} item(s)) / {greenColor}${totalDollarValueSpawned}{closeColor}({tracker.totalNumItems} item(s))\n" +
            $"Lost {redColor}${totalDollarValueLost}{closeColor} in value with {redColor}{tracker.itemsDestroyed}{closeColor} item(s) destroyed.\n" +
            $"Discovered {goldColor}{tracker.itemsDiscovered}{closeColor} out of {goldColor}{tracker.totalNumItems}{closeColor} item(s).\n";

        return runStatsString;
    }

    /// <summary>
    /// Called as the truck moves to the next level, so the cached strings the shop monitor reads
    /// reflect the level just finished.
    /// </summary>
    public void CompletedExtraction()
    {
        Blackbox.Instance.updateStrings();
        Logger.LogDebug("Completed Extraction, leaving level!");
    }
}

public static class BlackboxHelper
{
    /// <summary>
    /// Removes every "Valuable" and "(Clone)" and trims the ends, so "Valuable Vase(Clone)" becomes
    /// "Vase". Names containing "Enemy" are split on " - ": "Enemy - Small" becomes "ORB Small",
    /// and any other split returns "ORB " untrimmed. Cleaned names contain neither token, so
    /// cleaning them again leaves them unchanged.
    /// </summary>
    public static string getCleanedValuableObjectName(string name)
    {
        name = name.Replace("Valuable", "");
        name = name.Replace("(Clone)", "");
        if (name.Contains("Enemy"))
        {
            string[] arr = name.Split(" - ");
            name = "ORB ";
            if (arr.Length == 2)
                name += arr[1];
            else
                return name;
        }
        name = name.TrimStart();
        name = name.TrimEnd();

        return name;
    }

    /// <summary>
    /// Prefers the rigidbody's enemy parent name, then the EnemyParent name, then the GameObject's
    /// own name.
    /// </summary>
    public static string getNameOfEnemy(Enemy enemy)
    {
        string enemyName = "";
        if (enemy.HasRigidbody)
        {
            enemyName = enemy.Rigidbody.enemyParent.enemyName;
        }
        else if (enemy.EnemyParent)
        {
            enemyName = enemy.EnemyParent.enemyName;
        }
        else
        {
            enemyName = enemy.name;
        }

        return enemyName;
    }
}

/// <summary>
/// Keeps track of different events, such as item breaks and player damage
/// </summary>
public class ValuableEventTracker
{
    /// <summary>
    /// One entry per damaging hit; hits on the same item are not merged here but summed when the
    /// stats are built.
    /// </summary>
    public List<ItemBreakEvent> itemBreakEvents = new List<ItemBreakEvent>();
    public List<PlayerDamageEvent> playerDamageEvents = new List<PlayerDamageEvent>();
    /// <summary>
    /// Maps a tumbling player to whatever sent them tumbling; each entry is consumed once by
    /// getTargetCausedTumbleDamage.
    /// </summary>
    public Dictionary<PlayerTumble, string> impactHurtTracker = new Dictionary<PlayerTumble, string>();
    /// <summary>
    /// Valuables registered in the current level, removed again when extracted or destroyed.
    /// </summary>
    public List<ValuableObject> levelItems = new List<ValuableObject>();
 
    /// <summary>
    /// Leaves out surplus items, whose values the remaining-value display still includes.
    /// </summary>
    public float totalValueSpawnedOnMap = 0;
    /// <summary>
    /// Increased at spawn and reduced by each hit's lost value and by the value of each extracted
    /// item; zeroed when the level ends. The HaulUI patch displays it.
    /// </summary>
    public float totalValueLeftOnMap = 0;
    public float totalValueExtracted = 0;
    public float totalValueLost = 0;

    public int totalNumItemsExtracted = 0;
    public int totalNumItems = 0;
    public int itemsDiscovered = 0;
    public int itemsDestroyed = 0;

    public ValuableEventTracker()
    {

    }

    
    /// <summary>
    /// Also clears the cached display strings on the plugin, so the monitors show nothing new until
    /// the next updateStrings.
    /// </summary>
    public void resetRunStats()
    {
        Blackbox.Logger.LogDebug("Resetting stats.");
        itemBreakEvents.Clear();
        impactHurtTracker.Clear();
        playerDamageEvents.Clear();
        levelItems.Clear();

        totalValueSpawnedOnMap = 0;
        
        totalValueLeftOnMap = 0;
        totalValueExtracted = 0;
        totalNumItemsExtracted = 0;
        totalValueLost = 0;

        totalNumItems = 0;
        itemsDiscovered = 0;
        itemsDestroyed = 0;

        Blackbox.Instance.PostRunStatString = "";
        Blackbox.Instance.ItemDamageStringShort = "";
        Blackbox.Instance.ItemDamageStringDetailed.Clear();
    }

    /// <summary>
    /// Cleans the level objects and clears out the remaining damage value, because you dont want 
    /// to extract that anyway.
    /// </summary>
    public void runLevelComplete()
    {
        // Keeps the run totals and break events so the shop monitor can still report them; only
        // per-level references and the remaining value are dropped.
        Blackbox.Logger.LogDebug("Leaving run level, clearing references to level objects");
        levelItems.Clear();
        impactHurtTracker.Clear();
        totalValueLeftOnMap = 0;
    }



    /// <summary>
    /// Adds a info about an item that is breaking
    /// </summary>
    public void addBreakEvent(PhysGrabObjectImpactDetector __instance, float valueLost, bool broken)
    {
        //Get player name involved
        List<string> playerGrabbing = new List<string>();

        // Every player currently grabbing the item shares the blame for the hit.
        foreach (PhysGrabber physGrabber in __instance.physGrabObject.playerGrabbing)
        {
            playerGrabbing.Add(physGrabber.playerAvatar.playerName);
        }
        // Falls back to the last grabber, then to "Unknown", so the list always has at least one
        // name; the stat builders divide by its count.
        if (playerGrabbing.Count == 0)
        {
            if(__instance.physGrabObject.lastPlayerGrabbing)
            {
                playerGrabbing.Add(__instance.physGrabObject.lastPlayerGrabbing.playerName);
            }
            else
            {
                playerGrabbing.Add("Unknown");
            }
        }

        

        // Cleaned once here, so the stored events already hold display names.
        string valueObjectName = BlackboxHelper.getCleanedValuableObjectName(__instance.valuableObject.name);

        // The impact detector's instance ID identifies the item and lets later hits on the same
        // item be summed.
        ItemBreakEvent breakEvent = new ItemBreakEvent(__instance.GetInstanceID(),
            valueObjectName,

            __instance.valuableObject.dollarValueOriginal,

            //in case broken is set to true bc of threshold, the valueLost becomes slightly inaccurate
            valueLost,

            playerGrabbing,
            broken);
        itemBreakEvents.Add(breakEvent);

        // When the item breaks, the caller passes its whole remaining value as valueLost, so both
        // totals take that amount.
        totalValueLeftOnMap-= valueLost;
        totalValueLost += valueLost;
        Blackbox.Logger.LogDebug(string.Join(" and ", playerGrabbing) + " damaged " + valueObjectName +
            ". It lost $" +  (broken ? __instance.valuableObject.dollarValueCurrent : valueLost) +  " in value " + (broken ? "and broke." : "."));
    }

    /// <summary>
    /// Calculates how much damage each player caused to each item and returns the stats in a dictionary.
    /// </summary>
    public Dictionary<string, string> getDetailedStatsByValueLost()
    {
        // Player name to (item ID to summed share of lost value).
        Dictionary<string, Dictionary<int, float>> damageCausedByPlayer = new Dictionary<string, Dictionary<int, float>>();
        Dictionary<int, bool> brokenItemIDs = new Dictionary<int, bool>();

        Dictionary<int, string> itemIdsToNames = new Dictionary<int, string>();

        Dictionary<string, string> detailedPlayerDamageStats = new Dictionary<string, string>();

        //Fill a dictionary with key player name and value list of item break events involved with that player
        foreach (ItemBreakEvent itemBreak in itemBreakEvents)
        {
            // A hit is split evenly between the names on it, so $300 lost with two grabbers gives
            // each $150.
            float valueSplit = itemBreak.ValueLost / itemBreak.PlayerNamesCausedDamage.Count;
            // The first event seen for an item fixes its display name and its starting broken
            // flag.
            if(!itemIdsToNames.ContainsKey(itemBreak.ItemID))
            {
                itemIdsToNames[itemBreak.ItemID] = itemBreak.ItemName;
                brokenItemIDs[itemBreak.ItemID] = itemBreak.broke;
            }
            // Once any event for an item broke it, the flag stays true; later events can only turn
            // it on.
            if(!brokenItemIDs[itemBreak.ItemID])
            {
                brokenItemIDs[itemBreak.ItemID] = itemBreak.broke;
            }
            
            foreach (string playerName in itemBreak.PlayerNamesCausedDamage)
            {
                if (!damageCausedByPlayer.ContainsKey(playerName))
                    damageCausedByPlayer[playerName] = new Dictionary<int, float>();

                if (!damageCausedByPlayer[playerName].ContainsKey(itemBreak.ItemID))
                    damageCausedByPlayer[playerName][itemBreak.ItemID] = 0f;

                damageCausedByPlayer[playerName][itemBreak.ItemID] += valueSplit;
            }
        }


        foreach(KeyValuePair<string, Dictionary<int, float>> kvp in damageCausedByPlayer)
        {
            string detailString = "";
            int totalDamage = 0;
            foreach (KeyValuePair<int, float> kvp2 in kvp.Value)
            {

                // An item is marked destroyed for every player who damaged it, not only the one
                // whose hit broke it.
                string broken = brokenItemIDs[kvp2.Key] ? " - <color=#FF0000>DESTROYED</color>" : "";
                // Each item's share is rounded on its own, and totalDamage sums these rounded
                // values, so 10.4 + 10.4 shows a total of 20 matching the lines rather than 21.
                string value = SemiFunc.DollarGetString((int)Mathf.Round(kvp2.Value));
                string itemName = BlackboxHelper.getCleanedValuableObjectName(itemIdsToNames[kvp2.Key]);
                detailString += $"   {itemName} <color=#FF0000>-${"<u>" + value}</color></u>{broken}\n";

                totalDamage += (int) Mathf.Round(kvp2.Value);
            }

            // The per-item lines are wrapped in a small size tag under the player's total.
            detailedPlayerDamageStats[kvp.Key] = "Total: <color=#FF0000>-$" + "<u>" + SemiFunc.DollarGetString(totalDamage) + "</color></u>\n"
                + $"<size=0.1>{detailString}</size>";
        }
            
       

        return detailedPlayerDamageStats;



    }

    /// <summary>
    /// Same even split as the detailed stats, but summed per player only, one line per player.
    /// </summary>
    public string getStatsByPlayerValueLost()
    {
        Dictionary<string, float> playerNamesToValueSplit = new Dictionary<string, float>();
        //Fill a dictionary with key player name and value list of item break events involved with that player
        Dictionary<int, string> itemIds = new Dictionary<int, string>();
        foreach (ItemBreakEvent itemBreak in itemBreakEvents)
        {
            float valueSplit = itemBreak.ValueLost / itemBreak.PlayerNamesCausedDamage.Count;
            foreach (string playerName in itemBreak.PlayerNamesCausedDamage)
            {
                if (!playerNamesToValueSplit.ContainsKey(playerName))
                    playerNamesToValueSplit[playerName] = valueSplit;
                else
                    playerNamesToValueSplit[playerName] += valueSplit;
            }
        }

        // The dictionary is filled from the descending sort, so the list shows the largest loss
        // first.
        var sortedPlayerDamage = playerNamesToValueSplit.OrderByDescending(pair => pair.Value).ToDictionary(pair => pair.Key, pair => pair.Value);


        StringBuilder valueLostStr = new StringBuilder();
        foreach (var item in sortedPlayerDamage)
        {
            string value = SemiFunc.DollarGetString((int) Mathf.Round(item.Value));
            if (item.Key == "Unknown")
            {
                valueLostStr.AppendLine($"Unknown <color=#FF0000>-${"<u>" + value}</color></u>");
            }
            else
            {
                valueLostStr.AppendLine($"{item.Key} <color=#FF0000>-${"<u>" + value}</color></u>");
            }
        }

        return valueLostStr.ToString();

    }

    /// <summary>
    /// One damaging hit: the item, its original value, the value lost and the players blamed.
    /// </summary>
    public class ItemBreakEvent
    {
        public int ItemID;
        public string ItemName;
        public float ValueOriginal;
        public float ValueLost;
        public List<string> PlayerNamesCausedDamage;
        public bool broke; //true if broken

        public ItemBreakEvent(int _itemID, string _itemName, float _valueOriginal, float _valueLost, List<string> _playerNamesCausedDamage, bool _broke)
        {
            ItemID = _itemID;
            ItemName = _itemName;

            ValueOriginal = _valueOriginal;
            ValueLost = _valueLost;
            PlayerNamesCausedDamage = _playerNamesCausedDamage;
            broke = _broke;
        }

    }

    /// <summary>
    /// Uses the item's current value, after all damage, for both the extracted total and the
    /// reduction of the remaining value.
    /// </summary>
    public void itemExtractedEvent(ValuableObject valueObj)
    {
        totalNumItemsExtracted += 1;
        totalValueExtracted += valueObj.dollarValueCurrent;
        totalValueLeftOnMap -= valueObj.dollarValueCurrent;
        levelItems.Remove(valueObj);
    }

    /// <summary>
    /// Only counts; the object itself is not stored.
    /// </summary>
    public void discoveredObjectEvent(ValuableObject valueObj)
    {
        itemsDiscovered += 1;
    }


    /// <summary>
    /// Value totals are left alone because the break events already subtracted this item's
    /// remaining value.
    /// </summary>
    public void valuableItemDestroyed(ValuableObject destroyedObj)
    {
        levelItems.Remove(destroyedObj);

        itemsDestroyed += 1;
    }
    public void addValuableObject(ValuableObject item)
    {

        // Surplus items still count toward the item count and the remaining value.
        levelItems.Add(item);
        totalNumItems += 1;
        totalValueLeftOnMap += item.dollarValueCurrent;
        if(!item.name.Contains("surplus")) //despo trigger removes weird values without killing player
        {
            totalValueSpawnedOnMap += item.dollarValueCurrent;
        }

    }

    #region impact tracker

    /// <summary>
    /// Remembers which source caused the tumble impact of a player.
    /// </summary>
    public void addNewImpactSource(PlayerTumble target, string sourceName)
    {
        // Overwrites any earlier source for the same player, so the latest impact wins.
        impactHurtTracker[target] = sourceName;
    }

    /// <summary>
    /// entry for a damage event. Adds string to a player damage event list
    /// </summary>
    /// <remarks>
    /// entityType: 0 = enemy, 1 = another player, 2 = got hurt through tumble impact, 3 = unknown
    /// </remarks>
    public void addNewPlayerDamageEvent(string _playerDamaged,string _damageSourceEntityName, PlayerDamageEvent.EntityDamagedType _entityType,int _damageDone)
    {
        PlayerDamageEvent newEvent = new PlayerDamageEvent(  _playerDamaged,
                                                            _damageSourceEntityName,
                                                            _entityType,
                                                            _damageDone);
        playerDamageEvents.Add(newEvent);
    }

    /// <summary>
    /// Read-and-remove: a recorded source answers one lookup, and a player with none yields an
    /// empty string.
    /// </summary>
    public string getTargetCausedTumbleDamage(PlayerTumble target)
    {
        if(impactHurtTracker.ContainsKey(target))
        {
            string value = impactHurtTracker[target];
            impactHurtTracker.Remove(target);
            return value;
        }
        return "";
        
    }

    /// <summary>
    /// Plain record of one hit on a player; entityType uses the enum below.
    /// </summary>
    public class PlayerDamageEvent(string _playerDamaged, string _damageSourceEntityName, PlayerDamageEvent.EntityDamagedType _entityType, int _damageDone)
    {
        public string playerDamaged = _playerDamaged;
        public string damageSourceEntityName = _damageSourceEntityName;
        
        public EntityDamagedType entityType = _entityType;
        public int damageDone = _damageDone;

        /// <summary>
        /// The declaration order gives the values 0 to 3 listed in addNewPlayerDamageEvent's
        /// remarks.
        /// </summary>
        public enum EntityDamagedType
        {
            Enemy,
            Player,
            TumbleHit,
            Unknown
        }
    }
    #endregion

}
