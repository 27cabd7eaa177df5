using HarmonyLib;
using UnityEngine;

namespace CreatorProtect
{
    // Player.CheckCanRemovePiece is the gate the hammer runs through before it
    // allows a deconstruct. Making it return false refuses the removal.
    [HarmonyPatch(typeof(Player), "CheckCanRemovePiece")]
    internal static class Patch_Player_CheckCanRemovePiece
    {
        private static void Postfix(Player __instance, Piece piece, ref bool __result)
        {
            // This hook can only turn an allow into a refusal, never a refusal into an allow.
            if (!__result) return;                  // vanilla already refused, leave it
            if (!Plugin.BlockRemoval.Value) return;

            if (Plugin.LocalMayModify(piece)) return;   // owner or bypassed, allow

            __result = false;
            Plugin.NotifyBlocked(__instance);
            // This call only fills in the creator for the trace message. Its return value is
            // ignored.
            Plugin.IsProtected(piece, out long creator);
            Plugin.Trace("Blocked removal of " + piece.name + " (creator " +
                         creator + ") by " + Plugin.LocalPlayerId());
        }
    }
}
