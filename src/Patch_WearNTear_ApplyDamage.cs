using HarmonyLib;

namespace CreatorProtect
{
    // Refuses damage to protected pieces: all of it when BlockAllDamage is set,
    // otherwise only hits from players not allowed to modify the piece.
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.ApplyDamage))]
    internal static class Patch_WearNTear_ApplyDamage
    {
        private static bool Prefix(WearNTear __instance, float damage, HitData hitData, ref bool __result)
        {
            Piece piece = Plugin.PieceOf(__instance);
            if (!Plugin.IsProtected(piece, out long creator)) return true;

            // BlockAllDamage overrides BlockPlayerDamage and ignores who the attacker is, so even
            // the owner cannot damage the piece.
            if (Plugin.BlockAllDamage.Value)
            {
                __result = false;
                return false;
            }

            if (!Plugin.BlockPlayerDamage.Value) return true;
            // A missing hitData cannot be attributed to anyone, so the damage is allowed.
            if (hitData == null) return true;

            // Only a player swing is turned off. Monsters, fire and lightning still
            // land, which matches the scope of the two settings.
            Player attacker = hitData.GetAttacker() as Player;
            if (attacker == null) return true;

            long actor = attacker.GetPlayerID();
            if (Plugin.MayModify(creator, actor)) return true;

            Plugin.Trace("Blocked " + damage + " damage to " + __instance.name + " (creator " + creator + ") from character " + actor);
            // Setting __result to false tells the caller that no damage was applied.
            __result = false;
            return false;
        }
    }
}
