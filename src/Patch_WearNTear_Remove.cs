using HarmonyLib;
using UnityEngine;

namespace CreatorProtect
{
    // WearNTear.Remove is what actually destroys a piece. Refusing it here stops
    // the removal of protected pieces for anyone not allowed to modify them.
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Remove))]
    internal static class Patch_WearNTear_Remove
    {
        private static bool Prefix(WearNTear __instance, bool blockDrop)
        {
            // Unlike RPC_Remove, this check does not depend on ServerEnforcement, so the local
            // removal path is always guarded when BlockRemoval is set.
            if (!Plugin.BlockRemoval.Value) return true;

            Piece piece = Plugin.PieceOf(__instance);
            if (!Plugin.IsProtected(piece, out long creator)) return true;

            // Local calls have no sender, so the acting player is taken to be the local character.
            long actor = Plugin.LocalPlayerId();
            if (!Plugin.MayModify(creator, actor))
            {
                Plugin.Trace("Blocked WearNTear.Remove on " + __instance.name + " (creator " + creator + ")");
                return false;
            }

            // An allowed removal of a protected piece claims ownership first so
            // the local copy is the one that acts.
            ZNetView nview = __instance.GetComponent<ZNetView>();
            // ClaimOwnership is skipped when the view is invalid or already owned by this client,
            // so it is never called on a destroyed object.
            if (nview != null && nview.IsValid() && !nview.IsOwner())
                nview.ClaimOwnership();

            return true;
        }
    }

    // Removal requests can also arrive over the network from another client.
    // Vetoing the RPC keeps a request from someone not allowed to modify the piece
    // from being acted on.
    [HarmonyPatch(typeof(WearNTear), "RPC_Remove")]
    internal static class Patch_WearNTear_RPC_Remove
    {
        private static bool Prefix(WearNTear __instance, long sender, bool blockDrop)
        {
            // Networked requests are only vetoed when both settings are on. With ServerEnforcement
            // off, remote removals go through untouched.
            if (!Plugin.BlockRemoval.Value || !Plugin.ServerEnforcement.Value) return true;

            Piece piece = Plugin.PieceOf(__instance);
            if (!Plugin.IsProtected(piece, out long creator)) return true;

            // The RPC sender is a peer ID, not a character ID, so it has to be mapped before the
            // creator comparison.
            long actor = Plugin.ResolveActor(sender);
            if (Plugin.MayModify(creator, actor)) return true;

            Plugin.Trace("Vetoed networked removal of " + __instance.name + " (creator " + creator + ") requested by character " + actor);
            return false;
        }
    }
}
