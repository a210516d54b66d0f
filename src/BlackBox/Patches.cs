/*
 * Harmony hooks that connect game events to the Blackbox tracker and monitors. Item damage RPCs
 * become break events, destroy RPCs are sorted into extracted or destroyed by the 15% threshold,
 * value-set RPCs register spawned valuables and discover RPCs count discoveries. Level and shop
 * lifecycle hooks reset or trim the tracker and, on the host or in singleplayer, spawn the monitor
 * objects, over Photon in multiplayer. A HaulUI postfix appends the remaining map value to the
 * haul text while the player is in the truck.
 */
using HarmonyLib;
using REPOLib.Modules;
using System;
using UnityEngine;
using static Blackbox.Blackbox;
using Photon.Pun;
using TMPro;

namespace Blackbox;

[HarmonyPatch(typeof(PhysGrabObjectImpactDetector))]
internal static class PhysGrabObjectImpactDetectorPatch
{
    //hook
    [HarmonyPrefix]
    [HarmonyPatch(nameof(PhysGrabObjectImpactDetector.BreakRPC))]
    private static void BreakRPC_Prefix(PhysGrabObjectImpactDetector __instance, float valueLost, Vector3 _contactPoint, int breakLevel, bool _loseValue)
    {
        // Only levels count; a hit with _loseValue false changes no value, and objects without a
        // valuable are skipped.
        if (!SemiFunc.RunIsLevel()) return;
        if (!_loseValue) return;
        if (!__instance.valuableObject) return;

        //if the items dollar value will get reduced below 15% of its original value, it will be considered broken and that threshold will be used for calculations
        if (__instance.valuableObject.dollarValueCurrent - valueLost < __instance.valuableObject.dollarValueOriginal * 0.15f)
        {
            Blackbox.Instance.addBreakEvent(__instance, __instance.valuableObject.dollarValueCurrent, true);
        }
        else
        {
            Blackbox.Instance.addBreakEvent(__instance, valueLost);
        }
        // Events are recorded on every client that runs this RPC, but only the host or a
        // singleplayer game writes the level monitor.
        if (SemiFunc.IsMasterClientOrSingleplayer())
        {
            Blackbox.Instance.updateLevelMonitor();
        }


    }


   

}

[HarmonyPatch(typeof(PhysGrabObject))]
internal static class PhysGrabObjectPatch
{
    [HarmonyPrefix]
    [HarmonyPatch(nameof(PhysGrabObject.DestroyPhysGrabObjectRPC))]
    private static void DestroyPhysGrabObjectRPC_Prefix(PhysGrabObject __instance)
    {
        if (!SemiFunc.RunIsLevel()) return;
        // Only the host or a singleplayer game counts extractions and destructions.
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;

        
        ValuableObject valueObj = __instance.GetComponent<ValuableObject>();
        if (valueObj == null)
            return;


        //checks if the valuable object is destroyed instead of extracted
        if (valueObj.dollarValueCurrent < valueObj.dollarValueOriginal * 0.15f)
        {
            Blackbox.Instance.valueEventTracker.valuableItemDestroyed(valueObj);
        }
        else
        {
            string valueObjName = BlackboxHelper.getCleanedValuableObjectName(valueObj.name);
            Blackbox.Logger.LogDebug($"Item {valueObjName} got extracted");
            Blackbox.Instance.valueEventTracker.itemExtractedEvent(valueObj);

        }
    }

    
}

[HarmonyPatch(typeof(ValuableObject))]
internal static class ValuableObjectPatch
{
    [HarmonyPostfix]
    [HarmonyPatch(nameof(ValuableObject.DollarValueSetLogic))]
    private static void DollarValueSetLogic_Postfix(ValuableObject __instance)
    {
        // A postfix, so the dollar value has already been set when the item is registered.
        if (!SemiFunc.RunIsLevel()) return;
        string objectName = BlackboxHelper.getCleanedValuableObjectName(__instance.name);
        Blackbox.Instance.valueEventTracker.addValuableObject(__instance);
        Blackbox.Logger.LogDebug($"Valuable item \"{objectName}\" spawned, worth ${__instance.dollarValueCurrent}.");

    }
    [HarmonyPostfix]
    [HarmonyPatch(nameof(ValuableObject.DollarValueSetRPC))]
    private static void DollarValueSetRPC_Postfix(ValuableObject __instance)
    {
        // The RPC path registers items the same way as DollarValueSetLogic.
        if (!SemiFunc.RunIsLevel()) return;
        string objectName = BlackboxHelper.getCleanedValuableObjectName(__instance.name);
        Blackbox.Instance.valueEventTracker.addValuableObject(__instance);
        Blackbox.Logger.LogDebug($"Valuable item \"{objectName}\" spawned, worth ${__instance.dollarValueCurrent}.");
    }



    [HarmonyPrefix]
    [HarmonyPatch(nameof(ValuableObject.DiscoverRPC))]
    private static void DiscoverRPC_Prefix(ValuableObject __instance)
    {
        // Unlike the value patches, this one does not check RunIsLevel.
        string objectName = BlackboxHelper.getCleanedValuableObjectName(__instance.name);
        Blackbox.Instance.valueEventTracker.discoveredObjectEvent(__instance);
        Blackbox.Logger.LogDebug($"Valuable item \"{objectName}\" worth ${__instance.dollarValueCurrent} discovered.");
    }
}

[HarmonyPatch(typeof(TruckScreenText))]
internal static class TruckScreenTextPatch
{
    [HarmonyPrefix]
    [HarmonyPatch(nameof(TruckScreenText.GotoNextLevel))]
    private static void GotoNextLevelPrefix(TruckScreenText __instance)
    {
        // Refreshes the cached strings before the level is left so the shop shows this level's
        // results.
        Blackbox.Instance.CompletedExtraction();
    }

   
}





[HarmonyPatch(typeof(ShopManager))]
internal static class ShopManagerPatch
{
    [HarmonyPostfix]
    [HarmonyPatch(nameof(ShopManager.ShopInitialize))]
    private static void ShopInitialize_Postfix(ShopManager __instance)
    {
        // Spawns only in the shop, only if the prefab loaded, and only on the host or in
        // singleplayer.
        if (!SemiFunc.RunIsShop()) return;

        if (Blackbox.Instance.itemDmgMonitorShop == null)
            return;

        
        if (!SemiFunc.IsMasterClientOrSingleplayer())
            return;

        
        Vector3 spawnPosition = Blackbox.Instance.itemDmgMonitorShop.transform.position;
        Quaternion spawnRotation = Blackbox.Instance.itemDmgMonitorShop.transform.rotation;

        // Multiplayer spawns through Photon by prefab name, which needs the registration done in
        // Awake; singleplayer clones the prefab with its own transform.
        GameObject obj = GameManager.Multiplayer()
            ? PhotonNetwork.Instantiate(Blackbox.Instance.itemDmgMonitorShop.name, spawnPosition, spawnRotation)
            : UnityEngine.Object.Instantiate(Blackbox.Instance.itemDmgMonitorShop);


       

        if (obj == null)
        {
            Blackbox.Logger.LogError("Unable to instantiate Loss Monitor!");
            return;
        }

        Blackbox.Instance.itemDmgMonitorScriptShop = obj.GetComponent<MonitorTest>();

        // Each shop visit starts the rotation from the first player.
        Blackbox.Instance.currPlayerDisplayed = 0;
        Blackbox.Instance.updateShopMonitor();

        // Only multiplayer gets the repeating refresh; in singleplayer the monitor is written
        // once.
        if (SemiFunc.IsMultiplayer())
        {
            Blackbox.Instance.updateShopMonitorFlag = true;
            __instance.StartCoroutine(repeating());
        }
    }



    private static System.Collections.IEnumerator repeating()
    {
        // Refreshes every 4 seconds, which also rotates the player shown, until the run leaves the
        // shop or the flag is cleared.
        while (SemiFunc.RunIsShop() && Blackbox.Instance.updateShopMonitorFlag)
        {
            Blackbox.Instance.updateShopMonitor();
            yield return new WaitForSeconds(4f);
        }
    }
}
[HarmonyPatch(typeof(RunManager))]
internal static class RunManagerPatch
{
    [HarmonyPostfix]
    [HarmonyPatch(nameof(RunManager.LeaveToMainMenu))]
    private static void LeaveToMainMenu_Postfix(ShopManager __instance)
    {
        // Wipes all stats and stops the shop refresh loop when returning to the main menu.
        Blackbox.Instance.valueEventTracker.resetRunStats();
        Blackbox.Instance.updateShopMonitorFlag = false;
    }

    [HarmonyPostfix]
    [HarmonyPatch(nameof(RunManager.UpdateLevel))]
    private static void UpdateLevel_Postfix(RunManager __instance)
    {
        // Entering the shop trims only the level data; entering any level in the run's level list
        // wipes all stats, so the totals cover one level at a time. Levels not in that list leave
        // the stats alone.
        if (__instance.levelCurrent == __instance.levelShop)
        {
            Blackbox.Instance.valueEventTracker.runLevelComplete();
        }
        else
        {
            foreach (Level level in __instance.levels)
            {
                if (level.name == __instance.levelCurrent.name)
                {
                    Blackbox.Instance.valueEventTracker.resetRunStats();
                    Blackbox.Instance.updateShopMonitorFlag = false;
                    break;
                }
            }
        }
    }
}

[HarmonyPatch(typeof(SemiFunc))]
internal static class SemiFuncPatch
{
    [HarmonyPrefix]
    [HarmonyPatch(nameof(SemiFunc.StatSetSaveLevel))]
    private static void StatSetSaveLevel_Prefix()
    {

        // Same branching as the UpdateLevel postfix, also run when the level is saved; returns
        // early while no RunManager exists.
        if (RunManager.instance == null)
            return;

        if (RunManager.instance.levelCurrent == RunManager.instance.levelShop)
        {
            Blackbox.Instance.valueEventTracker.runLevelComplete();
        }
        else
        {
            foreach (Level level in RunManager.instance.levels)
            {
                if (level.name == RunManager.instance.levelCurrent.name)
                {
                    Blackbox.Instance.valueEventTracker.resetRunStats();
                    Blackbox.Instance.updateShopMonitorFlag = false;
                    break;
                }
            }
        }
        
    }
}


[HarmonyPatch(typeof(LevelGenerator))]
internal static class LevelGeneratorPatch
{
    [HarmonyPostfix]
    [HarmonyPatch(nameof(LevelGenerator.GenerateDone))]
    private static void GenerateDone_Postfix(LevelGenerator __instance)
    {
        // Level only, prefab loaded, host or singleplayer only.
        if (!SemiFunc.RunIsLevel()) return;
        if (Blackbox.Instance.itemDmgMonitorLevel == null)
        {
            return;
        }

        if (!SemiFunc.IsMasterClientOrSingleplayer())
            return;


        Vector3 spawnPosition = Blackbox.Instance.itemDmgMonitorLevel.transform.position;
        Quaternion spawnRotation = Blackbox.Instance.itemDmgMonitorLevel.transform.rotation;

        // The prefab's own position and rotation act as an offset from the object named "cctv";
        // without it they are used as world values.
        GameObject cctv = GameObject.Find("cctv");
        if (cctv == null)
        {
            Blackbox.Logger.LogWarning($"Couldnt find CCTV object, Monitor most likely in the wrong spot now.");
        }
        else
        {
            spawnPosition += cctv.transform.position;
            spawnRotation *= cctv.transform.rotation;
        }



        GameObject obj = GameManager.Multiplayer()
            ? PhotonNetwork.Instantiate(Blackbox.Instance.itemDmgMonitorLevel.name, spawnPosition, spawnRotation)
            : UnityEngine.Object.Instantiate(Blackbox.Instance.itemDmgMonitorLevel, spawnPosition, spawnRotation);


        if (obj == null)
        {
            Blackbox.Logger.LogError("Unable to instantiate Loss Monitor!");
            return;
        }

        Blackbox.Instance.itemDmgMonitorScriptLevel = obj.GetComponent<MonitorTest>();

        // Writes the empty header right away so the monitor has text before the first hit.
        Blackbox.Instance.itemDmgMonitorScriptLevel?.setText("DAMAGE DONE TO ITEMS:\n\n", SemiFunc.IsMultiplayer());
    }


   
}

[HarmonyPatch(typeof(HaulUI))]
internal static class HaulUIPatch
{
    [HarmonyPostfix]
    [HarmonyPatch(nameof(HaulUI.Update))]
    private static void Update_Postfix(HaulUI __instance)
    {
        // The cheap config check comes first because this runs every frame.
        if (!Blackbox.BlackBoxConfig.shouldDisplayRemainingValue()) return;

        // Check if the game is running and the player is within the truck
        if (SemiFunc.RunIsLevel() && RoundDirector.instance.extractionPointActive && PlayerAvatar.instance.RoomVolumeCheck.inTruck)
        {
            string moneyColorHex = "<color=#558B2F>$</color>";
            // Whole dollars, rounded from the float total.
            int remainingValue = (int) Mathf.Round(Blackbox.Instance.valueEventTracker.totalValueLeftOnMap);
            

            // Append the remaining value to the existing "Haul Goal" text
            __instance.Text.text += $"</u> <size=45>//</size> </color>{moneyColorHex}<u>{SemiFunc.DollarGetString(remainingValue)} left";
        }
    }
}
