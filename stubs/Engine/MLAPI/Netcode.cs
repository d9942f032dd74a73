// Stand-in for the MLAPI netcode library: NetworkManager with its modes and callbacks, NetworkObject,
// NetworkBehaviour, NetworkVariable and the UNet transport. A client reaches a server stand-in
// registered in-process at an address (NetworkTransport.Listeners) instead of over sockets.
using System;
using System.Collections.Generic;
using MLAPI.Transports;
using MLAPI.Transports.UNET;
using UnityEngine;

namespace MLAPI
{
    public class NetworkConfig
    {
        public byte[] ConnectionData = new byte[0];
        public NetworkTransport NetworkTransport;
    }

    public class NetworkClient
    {
        public NetworkObject PlayerObject;
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; internal set; }
        public NetworkConfig NetworkConfig = new NetworkConfig();
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        public readonly Dictionary<ulong, NetworkClient> ConnectedClients = new Dictionary<ulong, NetworkClient>();
        public Action<ulong> OnClientConnectedCallback, OnClientDisconnectCallback;
        bool connecting;

        void Awake() => Singleton = this;

        public void StartHost()
        {
            IsServer = IsClient = IsHost = IsConnectedClient = true;
            ConnectedClients[ServerClientId] = new NetworkClient();
        }

        /// <summary>
        /// This stub only sets IsServer; MLAPI's StartServer also starts the transport listening,
        /// whereas clients here find a server through NetworkTransport.Listeners.
        /// </summary>
        public void StartServer() => IsServer = true;

        /// <summary>Connects on the next frame through the transport, as a real connection would answer later.</summary>
        public void StartClient()
        {
            if (IsClient || IsServer)
            {
                Debug.Log("Cannot start Client while an instance is already running");
                return;
            }
            IsClient = connecting = true;
        }

        void Update()
        {
            if (!connecting) return;
            connecting = false;
            ((UNetTransport)NetworkConfig.NetworkTransport).Connect(this);
        }

        internal void Connected(ulong clientId)
        {
            IsConnectedClient = true;
            LocalClientId = clientId;
            ConnectedClients[clientId] = new NetworkClient();
            OnClientConnectedCallback?.Invoke(clientId);
        }

        internal void Disconnected()
        {
            IsClient = IsConnectedClient = false;
            ConnectedClients.Clear();
            OnClientDisconnectCallback?.Invoke(LocalClientId);
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsPlayerObject { get; private set; }
        public bool IsOwner => NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId;
        public bool IsLocalPlayer => IsPlayerObject && IsOwner;
        public bool IsOwnedByServer => OwnerClientId == NetworkManager.ServerClientId;

        /// <summary>
        /// Only records the owner; MLAPI's SpawnWithOwnership also spawns the object on the network
        /// for connected clients.
        /// </summary>
        public void SpawnWithOwnership(ulong clientId) => OwnerClientId = clientId;

        public void SpawnAsPlayerObject(ulong clientId)
        {
            OwnerClientId = clientId;
            IsPlayerObject = true;
            if (NetworkManager.Singleton.ConnectedClients.TryGetValue(clientId, out NetworkClient client)) client.PlayerObject = this;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServer => NetworkManager.Singleton.IsServer;
        public bool IsClient => NetworkManager.Singleton.IsClient;
    }
}

namespace MLAPI.NetworkVariable
{
    /// <summary>Setting Value to another value raises OnValueChanged(previous, new).</summary>
    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        T value;

        public NetworkVariable(T value) { this.value = value; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }
}

namespace MLAPI.NetworkVariable.Collections
{
    /// <summary>
    /// A plain List that replicates nothing; MLAPI's NetworkList sends its changes from the server
    /// to clients.
    /// </summary>
    public class NetworkList<T> : List<T> { }
}

namespace MLAPI.Messaging
{
    /// <summary>
    /// An empty attribute here; MLAPI's also has RequireOwnership, and MLAPI turns a client's call
    /// to a method marked with it into a message to the server.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute { }
}

namespace MLAPI.Transports
{
    public enum NetworkChannel : byte { Internal }

    /// <summary>What a server stand-in listening at an address does with clients.</summary>
    public interface IListener
    {
        /// <summary>The client id it gives, or null when it refuses the client.</summary>
        ulong? Approve(byte[] connectionData, bool overRelay);
        void Connected(NetworkManager client, ulong clientId);
        void Receive(ulong clientId, ArraySegment<byte> payload);
    }

    public abstract class NetworkTransport : MonoBehaviour
    {
        /// <summary>Server stand-ins by "address:port".</summary>
        public static readonly Dictionary<string, IListener> Listeners = new Dictionary<string, IListener>();
    }

    public static class RelayTransport
    {
        public static bool Enabled;
        /// <summary>Stand-in settings: the relay runs on this machine.</summary>
        public static string RelayAddress = "127.0.0.1";
        public static ushort RelayPort = 8888;
    }
}

namespace MLAPI.Transports.UNET
{
    public class UNetTransport : NetworkTransport
    {
        public string ConnectAddress = "127.0.0.1";
        public int ConnectPort = 7777;
        IListener server;
        NetworkManager manager;

        internal void Connect(NetworkManager manager)
        {
            this.manager = manager;
            string address = RelayTransport.Enabled ? RelayTransport.RelayAddress + ":" + RelayTransport.RelayPort : ConnectAddress + ":" + ConnectPort;
            Listeners.TryGetValue(address, out server);
            ulong? id = server?.Approve(manager.NetworkConfig.ConnectionData, RelayTransport.Enabled);
            if (id == null)
            {
                server = null;
                manager.Disconnected();
                return;
            }
            manager.Connected(id.Value);
            server.Connected(manager, id.Value);
        }

        /// <summary>Hands the bytes to the server.</summary>
        public void Send(ulong clientId, ArraySegment<byte> payload, NetworkChannel networkChannel) => server?.Receive(clientId, payload);

        /// <summary>The server's side closes the connection.</summary>
        public void Drop()
        {
            server = null;
            manager?.Disconnected();
        }
    }
}
