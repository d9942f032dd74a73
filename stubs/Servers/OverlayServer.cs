// Stand-in for the streamer's overlay server (the game's MLAPI server, plain). It listens at an
// address and port and as the relay, takes or refuses clients and learns their viewer names, reads
// the join-room bytes sent over the relay, answers a viewer's confirmation in chat with its address
// encrypted under that viewer's code (unless relay-only), spawns players and items in the client's
// scene (once a client is connected), sets their NetworkVariables as the network would, and can
// drop the client.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using DUCK.Crypto;
using MLAPI;
using MLAPI.Transports;
using MLAPI.Transports.UNET;
using UnityEngine;
using Object = UnityEngine.Object;

public class OverlayServer : IListener
{
    readonly string address;
    readonly bool relayOnly;
    readonly ChatServer chat;
    readonly GameObject playerPrefab, itemPrefab, pooPrefab;
    readonly Dictionary<string, string> lastLines = new Dictionary<string, string>();
    readonly Dictionary<string, NetworkPlayer> players = new Dictionary<string, NetworkPlayer>();
    readonly List<GameObject> spawned = new List<GameObject>();
    NetworkManager client;
    ulong nextClientId = 1;

    /// <summary>Refuses the clients that connect while set.</summary>
    public bool Refusing;
    /// <summary>The join-room requests read over the relay: tag, room name and the bytes sent.</summary>
    public readonly List<(int tag, string room, int length)> JoinRequests = new List<(int, string, int)>();
    public string ClientViewer { get; private set; }

    public OverlayServer(string host, int port, bool relayOnly, ChatServer chat, GameObject playerPrefab, GameObject itemPrefab, GameObject pooPrefab)
    {
        address = host + ":" + port;
        this.relayOnly = relayOnly;
        this.chat = chat;
        this.playerPrefab = playerPrefab;
        this.itemPrefab = itemPrefab;
        this.pooPrefab = pooPrefab;
        if (!relayOnly) NetworkTransport.Listeners[address] = this;
        NetworkTransport.Listeners[RelayTransport.RelayAddress + ":" + RelayTransport.RelayPort] = this;
        if (chat != null) chat.Message += OnChat;
    }

    /// <summary>Runs on the chat's threads: a viewer's line is kept as their code, and their
    /// confirmation is answered with this server's address encrypted under it.</summary>
    void OnChat(string viewer, string text)
    {
        int at = text.IndexOf(" successfully connected via ", StringComparison.Ordinal);
        if (at < 0)
        {
            lock (lastLines) lastLines[viewer] = text;
            return;
        }
        string code;
        lock (lastLines) lastLines.TryGetValue(text.Substring(0, at), out code);
        if (relayOnly || code == null) return;
        SimpleAESEncryption.AESEncryptedText encrypted = SimpleAESEncryption.Encrypt(address, code);
        chat.Post("streamoverlay", "&" + encrypted.EncryptedText + " " + encrypted.IV);
    }

    public ulong? Approve(byte[] connectionData, bool overRelay)
    {
        if (Refusing) return null;
        ClientViewer = Encoding.ASCII.GetString(connectionData);
        return nextClientId++;
    }

    public void Connected(NetworkManager client, ulong clientId)
    {
        this.client = client;
        if (playerPrefab != null) Spawn(ClientViewer, clientId);
    }

    public void Receive(ulong clientId, ArraySegment<byte> payload)
    {
        using var reader = new BinaryReader(new MemoryStream(payload.Array, payload.Offset, payload.Count));
        var request = (tag: reader.ReadInt32(), room: reader.ReadString(), length: payload.Count);
        Console.WriteLine($"overlay server: join room request, tag {request.tag:X8}, room '{request.room}', {request.length} bytes");
        JoinRequests.Add(request);
    }

    /// <summary>Spawns go only to a connected client, as MLAPI sends them.</summary>
    bool NoClient()
    {
        if (client == null) Console.WriteLine("overlay server: no client is connected, nothing spawned");
        return client == null;
    }

    NetworkPlayer Spawn(string viewer, ulong owner)
    {
        GameObject o = Object.Instantiate(playerPrefab);
        o.transform.position = new Vector3(spawned.Count % 5 * 1.5f - 3, 0, 0);
        o.GetComponent<NetworkObject>().SpawnAsPlayerObject(owner);
        spawned.Add(o);
        NetworkPlayer player = o.GetComponent<NetworkPlayer>();
        Sync(player, "colliderCenter", new Vector3(0, 0.5f, 0));
        Sync(player, "colliderSize", Vector3.one);
        player.SetName(viewer);
        players[viewer] = player;
        return player;
    }

    /// <summary>A viewer's avatar: spawned for another viewer, or changed where it is there.</summary>
    public NetworkPlayer SpawnAvatar(string viewer, string avatarType, string color)
    {
        var rgb = new Color(Hex(color, 1), Hex(color, 3), Hex(color, 5));
        if (NoClient()) return null;
        if (!players.TryGetValue(viewer, out NetworkPlayer player) || !player) player = Spawn(viewer, nextClientId++);
        player.SetAvatar(avatarType);
        player.SetColor(rgb);
        return player;
    }

    static float Hex(string color, int at) => int.Parse(color.Substring(at, 2), NumberStyles.HexNumber) / 255f;

    GameObject SpawnItem(GameObject prefab, string viewer)
    {
        if (NoClient()) return null;
        GameObject o = Object.Instantiate(prefab);
        o.transform.position = new Vector3(spawned.Count % 5 - 2, 3, 0);
        o.GetComponent<NetworkObject>().SpawnWithOwnership(NetworkManager.ServerClientId);
        spawned.Add(o);
        Sync(o.GetComponent<NetworkItem>(), "displayName", viewer);
        return o;
    }

    public GameObject SpawnBits(string viewer, int amount)
    {
        GameObject o = SpawnItem(itemPrefab, viewer);
        if (o != null) Sync(o.GetComponent<NetworkItem>(), "additionalData", amount.ToString());
        return o;
    }

    /// <summary>A viewer's poo; only its name is synced, since the additional data is a bits amount.</summary>
    public GameObject SpawnPoo(string viewer) => SpawnItem(pooPrefab, viewer);

    /// <summary>Sets a NetworkVariable by its field name, as the network would on the client.</summary>
    public static void Sync(object behaviour, string field, object value)
    {
        object variable = behaviour.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(behaviour);
        variable.GetType().GetProperty("Value").SetValue(variable, value);
    }

    /// <summary>Drops the client: its spawned objects go and it is told of the disconnect.</summary>
    public void Drop()
    {
        foreach (GameObject o in spawned) Object.Destroy(o);
        spawned.Clear();
        players.Clear();
        (client?.NetworkConfig.NetworkTransport as UNetTransport)?.Drop();
        client = null;
    }
}
