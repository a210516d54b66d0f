/*
 * Harmony patches record every hit a player takes, with a cause. The Hurt prefix names the enemy
 * found from the hit's index. If there is no such enemy, it asks the tracker for a name stored
 * earlier against the player's tumble. The HurtCollider, EnemyBang, Upscream and Floater patches
 * store that name through addNewImpactSource. They run before the crash or blast that later calls
 * Hurt, so the tracker already holds the source when the damage arrives.
 */
using HarmonyLib;
using static Blackbox.ValuableEventTracker.PlayerDamageEvent;

namespace Blackbox;

[HarmonyPatch(typeof(PlayerHealth))]
internal static class PlayerHealthPatch
{
    //the one place where the damage a player takes is recorded, with its cause
    [HarmonyPrefix]
    [HarmonyPatch(nameof(PlayerHealth.Hurt))]
    private static void Hurt_Prefix(PlayerHealth __instance, int damage, int enemyIndex)
    {
        ValuableEventTracker tracker = Blackbox.Instance.valueEventTracker;
        string playerName = __instance.playerAvatar.playerName;
        // A hurt with no enemy behind it, such as the -1 default index, gives no enemy here and
        // falls through to the tumble lookup.
        Enemy enemy = SemiFunc.EnemyGetFromIndex(enemyIndex);
        // The check uses Unity's object truth test, so a missing enemy takes the tumble path.
        string source = enemy ? BlackboxHelper.getNameOfEnemy(enemy) : tracker.getTargetCausedTumbleDamage(__instance.playerAvatar.tumble);
        // An enemy gives Enemy, a stored non-empty tumble source gives TumbleHit, and anything
        // else gives Unknown. For example, a Bang blast hurts through a hostless collider, so no
        // enemy is found, but the stored "Bang" makes it a TumbleHit.
        EntityDamagedType type = enemy ? EntityDamagedType.Enemy : source != "" ? EntityDamagedType.TumbleHit : EntityDamagedType.Unknown;
        // The empty string is replaced only after the type is chosen, because the type test reads
        // "" as no stored source.
        if (source == "")
            source = "Unknown";

        tracker.addNewPlayerDamageEvent(playerName, source, type, damage);
        Blackbox.Logger.LogDebug($"{playerName} took {damage} damage from {source} ({type}).");
    }
}

[HarmonyPatch(typeof(HurtCollider))]
internal static class HurtColliderPatch
{
    //an enemy that knocks a player into a tumble caused the crash that follows
    [HarmonyPostfix]
    [HarmonyPatch(nameof(HurtCollider.PlayerHurt))]
    private static void PlayerHurt_Postfix(HurtCollider __instance, PlayerAvatar _player)
    {
        // A collider without a host, like the Bang's blast, stores nothing here; the EnemyBang
        // patch covers that case.
        if (!__instance.enemyHost) return;
        Blackbox.Instance.valueEventTracker.addNewImpactSource(_player.tumble, BlackboxHelper.getNameOfEnemy(__instance.enemyHost));
    }
}

[HarmonyPatch(typeof(EnemyBang))]
internal static class EnemyBangPatch
{
    //the blast's hurt collider has no enemyHost, so the players in its reach remember the Bang before it hurts them
    [HarmonyPrefix]
    [HarmonyPatch(nameof(EnemyBang.ExplodeRPC))]
    private static void ExplodeRPC_Prefix(EnemyBang __instance)
    {
        string enemyName = BlackboxHelper.getNameOfEnemy(__instance.enemy);
        // Only players within 4 units of the Bang get its name; a player outside keeps whatever
        // source it had.
        foreach (PlayerAvatar player in SemiFunc.PlayerGetAllPlayerAvatarWithinRange(4f, __instance.transform.position))
        {
            Blackbox.Instance.valueEventTracker.addNewImpactSource(player.tumble, enemyName);
        }
    }
}

[HarmonyPatch(typeof(EnemyUpscreamAnim))]
internal static class EnemyUpscreamAnimPatch
{
    [HarmonyPostfix]
    [HarmonyPatch(nameof(EnemyUpscreamAnim.AttackImpulse))]
    private static void AttackImpulse_Postfix(EnemyUpscreamAnim __instance)
    {
        // As a postfix this runs after the impulse has set the tumble, so the name waits for the
        // crash's later Hurt.
        Blackbox.Instance.valueEventTracker.addNewImpactSource(__instance.controller.targetPlayer.tumble, BlackboxHelper.getNameOfEnemy(__instance.enemy));
    }
}

[HarmonyPatch(typeof(FloaterAttackLogic))]
internal static class FloaterAttackLogicPatch
{
    [HarmonyPostfix]
    [HarmonyPatch(nameof(FloaterAttackLogic.PlayerTumble))]
    private static void PlayerTumble_Postfix(FloaterAttackLogic __instance, PlayerAvatar _player)
    {
        // The Floater's own enemy is reached through its controller.
        Blackbox.Instance.valueEventTracker.addNewImpactSource(_player.tumble, BlackboxHelper.getNameOfEnemy(__instance.controller.enemy));
    }
}
