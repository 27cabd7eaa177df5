/*
 * Runs the plugin without the game: Start loads the plugin assembly, puts its [BepInPlugin] type
 * on an object, and sets up the console, the camera and an attacking monster; Run then acts out
 * each input line. Build stores every piece by name in Pieces, so hammer, hit, request and
 * unsupport find it by that name, and Show reports whether its network view is still valid. A line
 * whose first word is not a host command goes to the console's command table. Start must come
 * before Run, since Run uses the console and the monster that Start creates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace CreatorProtect.Example
{
    // Plays the part of BepInEx and the game around the plugin: loads it as the loader does,
    // starts the console and the camera, then acts out one line of standard input at a time
    // (see README) and prints what the game would show.
    internal static class Program
    {
        /// <summary>
        /// Building a name twice replaces the entry here, but the older object stays in the scene.
        /// </summary>
        internal static readonly Dictionary<string, WearNTear> Pieces = new Dictionary<string, WearNTear>();
        private static Terminal console;
        private static Character monster;

        private static void Main()
        {
            Start();
            string line;
            while ((line = Console.ReadLine()) != null) Run(line);
        }

        internal static void Start()
        {
            // The loader creates the [BepInPlugin] class of each plugin assembly on an object of its own.
            Type plugin = Assembly.Load("CreatorProtect").GetTypes().First(t => t.IsDefined(typeof(BepInPlugin), false));
            // Adding the component creates it and, in this engine, runs its Awake at once, before
            // any input line is read.
            new GameObject("BepInEx").AddComponent(plugin);
            console = new GameObject("Console").AddComponent<Terminal>();
            // The camera stands at 0 0 0 and looks along +z.
            new GameObject("Camera").AddComponent<GameCamera>();
            monster = new GameObject("Greyling").AddComponent<Character>();
        }

        internal static void Run(string line)
        {
            // Empty words are dropped, so doubled spaces still parse; a missing word throws
            // IndexOutOfRangeException, which the catch prints.
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            try
            {
                switch (w[0])
                {
                    case "player":
                        // The local player's object belongs to this client's peer, so it counts as
                        // owned here.
                        Player.m_localPlayer = Join(ZNetView.m_localPeerID, Number(w[1]));
                        return;
                    case "join":
                        Join(Number(w[1]), Number(w[2]));
                        return;
                    case "build":
                        Build(Number(w[1]), w[2], new Vector3(Float(w[3]), Float(w[4]), Float(w[5])));
                        Show(w[2]);
                        return;
                    case "hammer":
                        // Goes through the player's hammer check; with no local player this
                        // throws, and the catch prints the error.
                        Player.m_localPlayer.RemovePiece(Pieces[w[1]].GetComponent<Piece>());
                        break;
                    case "hit":
                        HitData hit = new HitData();
                        // First throws if no joined player has that ID.
                        hit.SetAttacker(w[3] == "monster" ? monster
                            : Player.GetAllPlayers().First(p => p.GetPlayerID() == Number(w[3])));
                        Pieces[w[1]].ApplyDamage(Float(w[2]), hit);
                        break;
                    case "request":
                        // What the network hands to the owner of the piece when that client asks.
                        AccessTools.Method(typeof(WearNTear), "RPC_Remove").Invoke(Pieces[w[1]], new object[] { Number(w[2]), false });
                        break;
                    case "unsupport":
                        Pieces[w[1]].m_supported = false;
                        Pieces[w[1]].CheckSupport();
                        break;
                    default:
                        console.TryRunCommand(line);
                        return;
                }
                Show(w[1]);
            }
            catch (Exception e)
            {
                // GetBaseException unwraps the TargetInvocationException that the reflection call
                // in request wraps around any error.
                Console.WriteLine("Could not do \"" + line + "\": " + e.GetBaseException().Message);
            }
        }

        private static Player Join(long peer, long playerId)
        {
            GameObject go = new GameObject("Player " + playerId.ToString(CultureInfo.InvariantCulture));
            // The view's Awake gave the object to the local peer; this hands it to the given peer,
            // so "join 4 404" makes player 404 on peer 4.
            go.AddComponent<ZNetView>().GetZDO().SetOwner(peer);
            Player player = go.AddComponent<Player>();
            player.SetPlayerID(playerId);
            return player;
        }

        private static void Build(long creator, string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.layer = LayerMask.NameToLayer("piece");
            go.transform.position = position;
            // ZNetView goes on before WearNTear, because WearNTear's Awake looks it up.
            go.AddComponent<ZNetView>();
            go.AddComponent<Piece>().SetCreator(creator);
            go.AddComponent<Collider>();
            Pieces[name] = go.AddComponent<WearNTear>();
        }

        private static void Show(string name)
        {
            WearNTear wnt = Pieces[name];
            // Destroying the object nulls its ZDO, and IsValid tests that ZDO.
            Console.WriteLine(name + (wnt.GetComponent<ZNetView>().IsValid()
                ? ": standing, health " + wnt.m_health.ToString(CultureInfo.InvariantCulture)
                : ": destroyed"));
        }

        private static long Number(string text)
        {
            return long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        private static float Float(string text)
        {
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
