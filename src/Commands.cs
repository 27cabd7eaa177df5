/*
 * Implements the `cprot` console command, which registers once when the game terminal initialises
 * and then sends every call to `Commands.Handle`. `Handle` picks a subcommand from the second
 * argument and runs one helper, and each helper prints to the calling terminal. The read-only
 * helpers report the local character ID, the creator of the piece under the crosshair, creator
 * counts over loaded pieces, and the current settings. `Mutate` is the only path that changes
 * state, through `Plugin.AddProtectedId` and `Plugin.RemoveProtectedId`. Loaded pieces are read
 * from a private game list by reflection, and the aimed piece is found by a physics raycast.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace CreatorProtect
{
    // In-game chat / F5 console commands.
    //
    //   cprot id      shows the character ID you are logged in as
    //   cprot look    shows the creator ID of the piece you are looking at
    //   cprot scan    counts loaded pieces per creator ID
    //   cprot list    shows what is currently protected
    //   cprot add N   protects creator N
    //   cprot remove N
    [HarmonyPatch(typeof(Terminal), "InitTerminal")]
    internal static class Patch_Terminal_InitTerminal
    {
        /// <summary>
        /// Static flag, so registration happens once per process however many times the postfix
        /// runs; without it a second `InitTerminal` would construct a second `cprot` command.
        /// </summary>
        private static bool _registered;

        private static void Postfix()
        {
            if (_registered) return;
            _registered = true;

            // The constructed object is not stored; every later `cprot` invocation is handed to
            // `Commands.Handle` with its arguments.
            new Terminal.ConsoleCommand(
                "cprot",
                "CreatorProtect. Subcommands: id | look | scan | list | add <id> | remove <id>",
                Commands.Handle);

            Plugin.Log.LogInfo("Registered console command: cprot");
        }
    }

    internal static class Commands
    {
        internal static void Handle(Terminal.ConsoleEventArgs args)
        {
            Terminal term = args.Context;
            // `args[0]` is the command word itself, so the subcommand is `args[1]`; lowercasing
            // makes `ADD` match `add`, and a bare `cprot` becomes `help`, which falls through to
            // the default branch.
            string sub = args.Length > 1 ? args[1].ToLowerInvariant() : "help";

            switch (sub)
            {
                case "id":
                    Id(term);
                    break;
                case "look":
                    Look(term);
                    break;
                case "scan":
                    Scan(term);
                    break;
                case "list":
                    List(term);
                    break;
                case "add":
                    Mutate(term, args, add: true);
                    break;
                case "remove":
                    Mutate(term, args, add: false);
                    break;
                // Covers `help` and any unrecognised subcommand alike.
                default:
                    term.AddString("cprot id      - show the character ID you are logged in as");
                    term.AddString("cprot look    - show the creator ID of the piece you are looking at");
                    term.AddString("cprot scan    - count loaded pieces per creator ID");
                    term.AddString("cprot list    - show the current protection settings");
                    term.AddString("cprot add <id>    - protect pieces created by that ID");
                    term.AddString("cprot remove <id> - stop protecting that ID");
                    break;
            }
        }

        private static void Id(Terminal term)
        {
            long id = Plugin.LocalPlayerId();
            // A zero ID is treated as no character yet, so nothing misleading is printed.
            if (id == 0)
            {
                term.AddString("No character loaded, so there is no ID to report yet.");
                return;
            }
            term.AddString("Your character ID is " + id.ToString(CultureInfo.InvariantCulture));
            term.AddString("Add it to ProtectedCreatorIds to protect everything this character has built.");
        }

        private static void Look(Terminal term)
        {
            Piece piece = RaycastPiece();
            if (piece == null)
            {
                term.AddString("No build piece under the crosshair. Stand closer and look straight at it.");
                return;
            }

            long creator = piece.GetCreator();
            // The creator from `IsProtected` is discarded because `GetCreator` was already read;
            // this call only answers whether the current settings cover the piece.
            bool protectedNow = Plugin.IsProtected(piece, out _);

            term.AddString("Piece:   " + piece.name);
            term.AddString("Creator: " + creator.ToString(CultureInfo.InvariantCulture) +
                           (creator == 0 ? "  (no creator recorded)" : ""));
            term.AddString("Protected right now: " + (protectedNow ? "yes" : "no"));

            // The add hint is skipped for creator 0, since there is no builder ID to offer.
            if (!protectedNow && creator != 0)
            {
                term.AddString("Run: cprot add " + creator.ToString(CultureInfo.InvariantCulture) +
                               "   to protect this builder.");
            }
        }

        private static void Scan(Terminal term)
        {
            List<Piece> all = AllPieces();
            // A null list means the reflected field was not found or held another type.
            if (all == null)
            {
                term.AddString("Could not read the piece list from the game.");
                return;
            }

            // creator ID -> piece count
            Dictionary<long, int> counts = new Dictionary<long, int>();
            for (int i = 0; i < all.Count; i++)
            {
                Piece p = all[i];
                // Null entries are skipped in the tally but still counted by `all.Count` in the
                // header line.
                if (p == null) continue;
                long creator = p.GetCreator();
                // Tally per creator, for example creators 5, 5, 7 give {5: 2, 7: 1}.
                if (counts.TryGetValue(creator, out int c)) counts[creator] = c + 1;
                else counts[creator] = 1;
            }

            List<KeyValuePair<long, int>> sorted = new List<KeyValuePair<long, int>>(counts);
            // Descending by piece count, so {5: 2, 7: 1} lists creator 5 first; ties keep no
            // guaranteed order because `List.Sort` is unstable.
            sorted.Sort((a, b) => b.Value.CompareTo(a.Value));

            term.AddString("Creators of the " + all.Count + " pieces currently loaded around you:");
            // At most 15 creators are printed.
            for (int i = 0; i < sorted.Count && i < 15; i++)
            {
                long creator = sorted[i].Key;
                string mark = creator == 0 ? "0 (no creator recorded)" : creator.ToString(CultureInfo.InvariantCulture);
                // Checked per creator ID alone, independent of any single piece.
                string flag = Plugin.IsCreatorProtected(creator) ? "  [protected]" : "";
                term.AddString("  " + sorted[i].Value.ToString(CultureInfo.InvariantCulture) +
                               " pieces  <- creator " + mark + flag);
            }
            term.AddString("Only loaded zones are counted, so stand in the base you care about.");
            term.AddString("The creator with by far the most pieces is almost certainly your builder character.");
        }

        private static void List(Terminal term)
        {
            term.AddString("Protected creators: " + Plugin.DescribeProtected());
            term.AddString("ProtectAllCreators: " + Plugin.ProtectAllCreators.Value);
            term.AddString("ProtectUnownedPieces: " + Plugin.ProtectUnownedPieces.Value);
            // An empty bypass setting is shown as (none) instead of a blank.
            term.AddString("Bypass IDs: " + (Plugin.BypassPlayerIds.Value.Length == 0
                ? "(none)" : Plugin.BypassPlayerIds.Value));
            term.AddString("BlockRemoval=" + Plugin.BlockRemoval.Value +
                           "  BlockPlayerDamage=" + Plugin.BlockPlayerDamage.Value +
                           "  BlockAllDamage=" + Plugin.BlockAllDamage.Value);
            term.AddString("BlockResourceDrops=" + Plugin.BlockResourceDrops.Value +
                           "  PreventCollapse=" + Plugin.PreventCollapse.Value +
                           "  ServerEnforcement=" + Plugin.ServerEnforcement.Value);
        }

        private static void Mutate(Terminal term, Terminal.ConsoleEventArgs args, bool add)
        {
            // Needs `args[2]`, the ID after `add` or `remove`.
            if (args.Length < 3)
            {
                term.AddString("Usage: cprot " + (add ? "add" : "remove") + " <character id>");
                return;
            }

            // Invariant parsing with `NumberStyles.Integer` accepts an optional sign and
            // surrounding whitespace, so ` -12 ` parses to -12; anything outside the long range
            // fails and lands in the error branch.
            if (!long.TryParse(args[2].Trim(), NumberStyles.Integer,
                               CultureInfo.InvariantCulture, out long id))
            {
                term.AddString(args[2] + " is not a number.");
                return;
            }

            // A false result means the list did not change: an add of an ID already present, or a
            // remove of one that is absent.
            bool ok = add ? Plugin.AddProtectedId(id) : Plugin.RemoveProtectedId(id);
            if (!ok)
            {
                term.AddString(add ? "That ID was already protected."
                                   : "That ID was not in the protected list.");
                return;
            }

            term.AddString((add ? "Now protecting creator " : "No longer protecting creator ") +
                           id.ToString(CultureInfo.InvariantCulture));
            // Reprints the full list so the effect of the change is visible straight away.
            term.AddString("Protected creators: " + Plugin.DescribeProtected());
            term.AddString("Saved to the config file. Remember the server needs the same setting.");
        }

        private static Piece RaycastPiece()
        {
            GameCamera cam = GameCamera.instance;
            if (cam == null) return null;

            // Terrain and static layers are included so they stop the ray; a hit on them usually
            // has no `Piece` parent and yields null rather than a piece behind the wall.
            int mask = LayerMask.GetMask("piece", "piece_nonsolid", "static_solid", "Default_small", "terrain");
            // Cast from the camera along its view direction, up to 50 units.
            if (!Physics.Raycast(cam.transform.position, cam.transform.forward, out RaycastHit hit, 50f, mask))
                return null;
            if (hit.collider == null) return null;
            // Searches up the hierarchy, because the collider hit can sit on a child object of the
            // piece.
            return hit.collider.GetComponentInParent<Piece>();
        }

        private static List<Piece> AllPieces()
        {
            // Piece.s_allPieces is private static, so reach it by reflection.
            FieldInfo f = AccessTools.Field(typeof(Piece), "s_allPieces");
            // If the game no longer has this field, `Scan` reports the failure instead of
            // throwing.
            if (f == null) return null;
            return f.GetValue(null) as List<Piece>;
        }
    }
}
