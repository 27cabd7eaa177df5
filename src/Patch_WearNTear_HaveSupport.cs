using HarmonyLib;

namespace CreatorProtect
{
    // WearNTear.HaveSupport is the support calculation for structures. When it
    // returns false the piece collapses, so protected pieces are reported as
    // supported instead.
    [HarmonyPatch(typeof(WearNTear), "HaveSupport")]
    internal static class Patch_WearNTear_HaveSupport
    {
        private static void Postfix(WearNTear __instance, ref bool __result)
        {
            // Pieces that are already supported are left alone. Only a failing support check is
            // overridden.
            if (__result) return;
            if (!Plugin.PreventCollapse.Value) return;

            Piece piece = Plugin.PieceOf(__instance);
            // Protection alone decides the result, so the creator is discarded.
            if (!Plugin.IsProtected(piece, out _)) return;

            // Deliberately no actor check here: collapse has no player behind it.
            __result = true;
        }
    }
}
