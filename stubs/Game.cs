// Stand-in for the game's own classes: only the members that the plugin and the example call,
// doing what the game does with them so that a blocked or an allowed action shows.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    private static List<Piece> s_allPieces = new List<Piece>();
    private long m_creator;

    private void Awake() { s_allPieces.Add(this); }
    private void OnDestroy() { s_allPieces.Remove(this); }

    public long GetCreator() { return m_creator; }
    public void SetCreator(long uid) { m_creator = uid; }

    public void DropResources(HitData hitData = null)
    {
        Console.WriteLine(name + " drops its resources");
    }
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    // The support the structure below gives the piece; none makes it collapse.
    public bool m_supported = true;
    private ZNetView m_nview;

    private void Awake() { m_nview = GetComponent<ZNetView>(); }

    public void Remove(bool blockDrop = false)
    {
        DestroyPiece(null, blockDrop);
    }

    // A removal that another client asked for; only the owner of the piece acts on it.
    private void RPC_Remove(long sender, bool blockDrop)
    {
        if (m_nview.IsOwner()) DestroyPiece(null, blockDrop);
    }

    public bool ApplyDamage(float damage, HitData hitData)
    {
        if (!m_nview.IsValid()) return false;
        m_health -= damage;
        if (m_health <= 0f) DestroyPiece(hitData, false);
        return true;
    }

    private bool HaveSupport() { return m_supported; }

    // The game's structure check: a piece without support collapses.
    public void CheckSupport()
    {
        if (!HaveSupport()) DestroyPiece(null, false);
    }

    private void DestroyPiece(HitData hitData, bool blockDrop)
    {
        if (!m_nview.IsValid()) return;
        if (!blockDrop) GetComponent<Piece>().DropResources(hitData);
        Destroy(gameObject);
    }
}

// The network data of an object: only who owns it.
public class ZDO
{
    private long m_owner;

    public long GetOwner() { return m_owner; }
    public void SetOwner(long uid) { m_owner = uid; }
}

public class ZNetView : MonoBehaviour
{
    // This client's peer ID in the session.
    public static long m_localPeerID = 1;
    private ZDO m_zdo = new ZDO();

    private void Awake() { m_zdo.SetOwner(m_localPeerID); }
    private void OnDestroy() { m_zdo = null; }

    public ZDO GetZDO() { return m_zdo; }
    public bool IsValid() { return m_zdo != null; }
    public bool IsOwner() { return IsValid() && m_zdo.GetOwner() == m_localPeerID; }
    public void ClaimOwnership() { m_zdo.SetOwner(m_localPeerID); }
}

public class Character : MonoBehaviour
{
}

public class Player : Character
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();
    private long m_playerID;

    private void Awake() { s_players.Add(this); }

    public static List<Player> GetAllPlayers() { return s_players; }
    public long GetPlayerID() { return m_playerID; }
    public void SetPlayerID(long playerID) { m_playerID = playerID; }

    // The hammer's deconstruct: the game's check, then the removal.
    public bool RemovePiece(Piece piece)
    {
        if (!CheckCanRemovePiece(piece)) return false;
        piece.GetComponent<WearNTear>().Remove();
        return true;
    }

    private bool CheckCanRemovePiece(Piece piece) { return piece.GetComponent<WearNTear>() != null; }

    public void Message(MessageHud.MessageType type, string msg)
    {
        Console.WriteLine("[" + type + "] " + msg);
    }
}

public class HitData
{
    private Character m_attacker;

    public Character GetAttacker() { return m_attacker; }
    public void SetAttacker(Character attacker) { m_attacker = attacker; }
}

public class MessageHud
{
    public enum MessageType { Center }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() { instance = this; }
}

public class Terminal : MonoBehaviour
{
    private static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    private void Awake() { InitTerminal(); }

    // Where the game registers its own commands; plugins hook in here.
    private void InitTerminal() { }

    public void AddString(string text)
    {
        Console.WriteLine(text);
    }

    // Runs a line typed into the console.
    public void TryRunCommand(string text)
    {
        string[] args = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        if (commands.TryGetValue(args[0].ToLowerInvariant(), out ConsoleCommand command))
            command.Run(new ConsoleEventArgs(args, this));
        else
            AddString("Unknown command " + args[0]);
    }

    public class ConsoleCommand
    {
        private readonly ConsoleEvent m_action;

        // Creating a command registers it with the console.
        public ConsoleCommand(string command, string description, ConsoleEvent action)
        {
            m_action = action;
            commands[command.ToLowerInvariant()] = this;
        }

        internal void Run(ConsoleEventArgs args) { m_action(args); }
    }

    public class ConsoleEventArgs
    {
        private readonly string[] m_args;

        public ConsoleEventArgs(string[] args, Terminal context)
        {
            m_args = args;
            Context = context;
        }

        public Terminal Context { get; }
        public int Length { get { return m_args.Length; } }
        public string this[int i] { get { return m_args[i]; } }
    }
}
