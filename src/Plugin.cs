/*
 * Holds the protection rules that the patches and console commands share, as static members that
 * Awake fills in, so no rule can be evaluated before Awake has run. A protection check goes from
 * IsProtected to IsCreatorProtected, and permission to act goes through MayModify. Both read the
 * comma-separated ID settings through ParseIds on every call, with no cached list. A command's
 * edit or a config change therefore takes effect at the very next check. EditProtected is the only
 * writer, and it stores the list back through JoinIds in a form that ParseIds reads back.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace CreatorProtect
{
    // The plugin that BepInEx creates inside the game: it binds the settings and applies every
    // patch of this assembly, and holds the protection rules the patches and commands share.
    [BepInPlugin(PluginGuid, "CreatorProtect", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// This string is the BepInEx plugin GUID and also the Harmony instance ID passed to
        /// PatchAll.
        /// </summary>
        public const string PluginGuid = "CreatorProtect";

        /// <summary>
        /// Assigned at the start of Awake; Trace and other callers use it without a null check.
        /// </summary>
        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> BlockRemoval;
        internal static ConfigEntry<bool> BlockPlayerDamage;
        internal static ConfigEntry<bool> BlockAllDamage;
        internal static ConfigEntry<bool> BlockResourceDrops;
        internal static ConfigEntry<bool> PreventCollapse;
        internal static ConfigEntry<bool> ServerEnforcement;
        internal static ConfigEntry<bool> ProtectAllCreators;
        internal static ConfigEntry<bool> ProtectUnownedPieces;
        internal static ConfigEntry<string> ProtectedCreatorIds;
        internal static ConfigEntry<string> BypassPlayerIds;

        private void Awake()
        {
            Log = Logger;
            // Every entry is bound before PatchAll, so the settings are in place before any
            // patched method runs.
            ProtectedCreatorIds = Config.Bind("Protection", "ProtectedCreatorIds", "", "Creator IDs to protect, comma-separated.");
            ProtectAllCreators = Config.Bind("Protection", "ProtectAllCreators", false, "Protect every creator's pieces.");
            ProtectUnownedPieces = Config.Bind("Protection", "ProtectUnownedPieces", false, "Protect pieces with no creator recorded.");
            BypassPlayerIds = Config.Bind("Protection", "BypassPlayerIds", "", "IDs that may modify any piece, comma-separated.");
            BlockRemoval = Config.Bind("Blocking", "BlockRemoval", true, "Refuse deconstruction and removal.");
            BlockPlayerDamage = Config.Bind("Blocking", "BlockPlayerDamage", true, "Refuse damage from players.");
            BlockAllDamage = Config.Bind("Blocking", "BlockAllDamage", false, "Refuse all damage.");
            BlockResourceDrops = Config.Bind("Blocking", "BlockResourceDrops", true, "Drop no resources.");
            PreventCollapse = Config.Bind("Blocking", "PreventCollapse", true, "Never collapse.");
            ServerEnforcement = Config.Bind("Blocking", "ServerEnforcement", true, "Also veto removals that other clients request.");

            // PatchAll applies every HarmonyPatch class in this assembly, including the one that
            // registers the cprot console command.
            new Harmony(PluginGuid).PatchAll(Assembly.GetExecutingAssembly());
        }

        internal static Piece PieceOf(WearNTear wnt)
        {
            return wnt == null ? null : wnt.GetComponent<Piece>();
        }

        internal static bool IsProtected(Piece piece, out long creator)
        {
            // A null piece reports creator 0 but is never protected, even with
            // ProtectUnownedPieces on, because of the piece != null test.
            creator = piece == null ? 0 : piece.GetCreator();
            return piece != null && IsCreatorProtected(creator);
        }

        // Creator 0 means no builder was recorded, and only ProtectUnownedPieces covers it.
        internal static bool IsCreatorProtected(long creator)
        {
            // For example, creator 0 with ProtectUnownedPieces false is unprotected, even when
            // ProtectAllCreators is true.
            if (creator == 0) return ProtectUnownedPieces.Value;
            // When ProtectAllCreators is true the || short-circuits, so the ID list is not parsed
            // at all.
            return ProtectAllCreators.Value || ParseIds(ProtectedCreatorIds.Value).Contains(creator);
        }

        // Nobody owns a piece with no creator recorded, so only bypass IDs may modify it.
        internal static bool MayModify(long creator, long actor)
        {
            // An actor of 0, which ResolveActor returns when no player matches, passes only if 0
            // itself is listed in BypassPlayerIds.
            return (creator != 0 && actor == creator) || ParseIds(BypassPlayerIds.Value).Contains(actor);
        }

        // True for unprotected pieces too, so the hammer keeps working on them.
        internal static bool LocalMayModify(Piece piece)
        {
            return !IsProtected(piece, out long creator) || MayModify(creator, LocalPlayerId());
        }

        internal static long LocalPlayerId()
        {
            // Returns 0 when no local player exists, and callers treat 0 as "no character".
            return Player.m_localPlayer == null ? 0 : Player.m_localPlayer.GetPlayerID();
        }

        // A network peer is known by the character whose view it owns.
        internal static long ResolveActor(long sender)
        {
            foreach (Player player in Player.GetAllPlayers())
            {
                ZNetView nview = player.GetComponent<ZNetView>();
                // The first player whose valid view is owned by the sender wins.
                if (nview != null && nview.IsValid() && nview.GetZDO().GetOwner() == sender)
                    return player.GetPlayerID();
            }
            return 0;
        }

        internal static void NotifyBlocked(Player player)
        {
            player.Message(MessageHud.MessageType.Center, "This piece is protected by its creator.");
        }

        internal static void Trace(string message)
        {
            Log.LogDebug(message);
        }

        internal static string DescribeProtected()
        {
            List<long> ids = ParseIds(ProtectedCreatorIds.Value);
            // Shows "(none)" for an empty setting and also when no entry parses as a number.
            return ids.Count == 0 ? "(none)" : JoinIds(ids, ", ");
        }

        internal static bool AddProtectedId(long id) { return EditProtected(id, true); }
        internal static bool RemoveProtectedId(long id) { return EditProtected(id, false); }

        // False when the list would not change; a change is written to the config file.
        private static bool EditProtected(long id, bool add)
        {
            List<long> ids = ParseIds(ProtectedCreatorIds.Value);
            // For example, adding 5 when 5 is present gives true == true and returns false;
            // removing an absent 5 gives false == false and also returns false.
            if (ids.Contains(id) == add) return false;
            if (add) ids.Add(id);
            else ids.Remove(id);
            // This rewrite also normalises the setting: "12, x,12" plus add 7 is stored as "12,7",
            // with bad entries and duplicates dropped.
            ProtectedCreatorIds.Value = JoinIds(ids, ",");
            return true;
        }

        // Entries that are not numbers are skipped, so one typo does not void the whole list.
        private static List<long> ParseIds(string text)
        {
            List<long> ids = new List<long>();
            // An empty setting splits into one empty part that fails to parse, so it yields an
            // empty list.
            foreach (string part in text.Split(','))
            {
                if (long.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long id)
                    && !ids.Contains(id))
                    ids.Add(id);
            }
            return ids;
        }

        private static string JoinIds(List<long> ids, string separator)
        {
            // The invariant culture keeps the output readable by ParseIds, which also parses with
            // the invariant culture.
            return string.Join(separator, ids.ConvertAll(id => id.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
