using HarmonyLib;

namespace CreatorProtect
{
    // Suppresses the resources a protected piece would drop when it is destroyed
    // by someone not allowed to modify it.
    [HarmonyPatch(typeof(Piece), nameof(Piece.DropResources))]
    internal static class Patch_Piece_DropResources
    {
        private static bool Prefix(Piece __instance, HitData hitData)
        {
            // The local player is treated as the destroyer, so on each client the decision depends
            // on who is playing there.
            if (!Plugin.BlockResourceDrops.Value) return true;

            if (!Plugin.IsProtected(__instance, out long creator)) return true;
            // Owners and bypassed players still get their materials back when they deconstruct.
            if (Plugin.MayModify(creator, Plugin.LocalPlayerId())) return true;

            Plugin.Trace("Suppressed resource drop from " + __instance.name + " (creator " + creator + ")");
            return false;
        }
    }
}
