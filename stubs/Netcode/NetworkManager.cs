// Stand-in for Netcode for GameObjects' NetworkManager, NetworkClient, NetworkSpawnManager and NetworkSceneManager
// (Unity.Netcode), within one process. A host is client 0 and owns the objects it spawns. A client started with
// StartClient connects, on a later frame as over a network, to the host in this process whose UnityTransport relay
// connection data matches the client's host connection data (a test can add a second NetworkManager + UnityTransport
// as the other player); with no such host the client keeps waiting, unconnected, as over a relay no host answers.
// A client dropped by its server is told so with the server's id (ServerClientId), as its transport names the peer.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        private static readonly List<NetworkManager> hosts = new List<NetworkManager>();
        private readonly List<NetworkClient> clients = new List<NetworkClient>();
        private NetworkManager server;
        private ulong nextClientId = 1;

        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }
        public IReadOnlyList<NetworkClient> ConnectedClientsList => clients;
        public NetworkSceneManager SceneManager { get; private set; }
        public NetworkSpawnManager SpawnManager { get; private set; }
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        private void OnEnable()
        {
            DontDestroyOnLoad(gameObject);
            if (Singleton == null) Singleton = this;
        }

        internal override void OnComponentDestroyed()
        {
            Shutdown();
            if (ReferenceEquals(Singleton, this)) Singleton = null;
        }

        public bool StartHost()
        {
            if (IsListening) return false;
            Begin(true);
            clients.Add(new NetworkClient(this, ServerClientId, null));
            hosts.Add(this);
            SpawnSceneObjects();
            OnClientConnectedCallback?.Invoke(ServerClientId);
            return true;
        }

        public bool StartClient()
        {
            if (IsListening) return false;
            Begin(false);
            return true;
        }

        private void Update()
        {
            if (!IsListening || IsServer || server != null) return;
            UnityTransport transport = GetComponent<UnityTransport>();
            hosts.FirstOrDefault(h => transport != null && h.GetComponent<UnityTransport>() is UnityTransport t && t.Serves(transport))?.Accept(this);
        }

        public void Shutdown()
        {
            if (!IsListening) return;
            foreach (NetworkClient client in clients.ToList()) client.peer?.Dropped();
            server?.Remove(this);
            foreach (NetworkObject spawned in SpawnManager.spawned.ToList()) spawned.ShutDown();
            hosts.Remove(this);
            clients.Clear();
            server = null;
            IsServer = IsClient = IsListening = false;
            LocalClientId = 0;
            nextClientId = 1;
            SceneManager = null;
            SpawnManager = null;
        }

        public void DisconnectClient(ulong clientId)
        {
            if (!IsServer) throw new InvalidOperationException("Only the server can disconnect a client.");
            NetworkManager peer = clients.FirstOrDefault(c => c.ClientId == clientId)?.peer;
            if (peer == null) return;
            Remove(peer);
            peer.Dropped();
        }

        private void Begin(bool asServer)
        {
            IsServer = asServer; IsClient = true; IsListening = true;
            LocalClientId = ServerClientId;
            SceneManager = new NetworkSceneManager(this);
            SpawnManager = new NetworkSpawnManager();
        }

        private void Accept(NetworkManager client)
        {
            ulong id = nextClientId++;
            clients.Add(new NetworkClient(this, id, client));
            client.server = this;
            client.LocalClientId = id;
            OnClientConnectedCallback?.Invoke(id);
            client.OnClientConnectedCallback?.Invoke(id);
        }

        private void Remove(NetworkManager client)
        {
            if (clients.RemoveAll(c => c.peer == client) == 0) return;
            OnClientDisconnectCallback?.Invoke(client.LocalClientId);
        }

        /// <summary>A client whose server went away or disconnected it: it shuts down and is told so.</summary>
        private void Dropped()
        {
            server = null;
            Shutdown();
            OnClientDisconnectCallback?.Invoke(ServerClientId);
        }

        /// <summary>This manager and the clients connected to it in this process, which all see a scene event.</summary>
        internal IEnumerable<NetworkManager> Members() => clients.Select(c => c.peer).Where(p => p != null).Prepend(this).ToList();

        /// <summary>The server spawns the objects placed in the loaded scenes that are not spawned yet.</summary>
        internal void SpawnSceneObjects()
        {
            if (!IsServer) return;
            foreach (NetworkObject placed in FindObjectsByType<NetworkObject>(FindObjectsSortMode.InstanceID)) placed.Spawned(this, true);
        }
    }

    public class NetworkClient
    {
        private readonly NetworkManager server;
        internal readonly NetworkManager peer;
        internal NetworkClient(NetworkManager server, ulong clientId, NetworkManager peer) { this.server = server; ClientId = clientId; this.peer = peer; }
        public ulong ClientId { get; }
        /// <summary>The server owns every object it spawns; other clients own none.</summary>
        public List<NetworkObject> OwnedObjects =>
            ClientId == NetworkManager.ServerClientId && server.SpawnManager != null ? server.SpawnManager.spawned.ToList() : new List<NetworkObject>();
    }

    public class NetworkSpawnManager
    {
        internal readonly List<NetworkObject> spawned = new List<NetworkObject>();
    }

    public enum SceneEventProgressStatus { None, Started, SceneNotLoaded, SceneEventInProgress, InvalidSceneName, ServerOnlyAction }

    public class NetworkSceneManager
    {
        public delegate void OnLoadDelegateHandler(ulong clientId, string sceneName, LoadSceneMode loadSceneMode, AsyncOperation asyncOperation);
        public delegate void OnEventCompletedDelegateHandler(string sceneName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut);
        public event OnLoadDelegateHandler OnLoad;
        public event OnEventCompletedDelegateHandler OnLoadEventCompleted;
        private readonly NetworkManager manager;
        private AsyncOperation loading;

        internal NetworkSceneManager(NetworkManager manager) { this.manager = manager; }

        /// <summary>The server loads the scene for everyone, spawns its placed objects, then raises the completed event.</summary>
        public SceneEventProgressStatus LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            if (!manager.IsServer) return SceneEventProgressStatus.ServerOnlyAction;
            if (loading != null && !loading.isDone) return SceneEventProgressStatus.SceneEventInProgress;
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, loadSceneMode);
            if (operation == null) return SceneEventProgressStatus.InvalidSceneName;
            loading = operation;
            IEnumerable<NetworkManager> members = manager.Members();
            foreach (NetworkManager m in members) m.SceneManager?.OnLoad?.Invoke(m.LocalClientId, sceneName, loadSceneMode, operation);
            operation.completed += _ =>
            {
                if (!manager.IsListening) return;
                manager.SpawnSceneObjects();
                List<ulong> completed = members.Where(m => m.IsListening).Select(m => m.LocalClientId).ToList();
                foreach (NetworkManager m in members) m.SceneManager?.OnLoadEventCompleted?.Invoke(sceneName, loadSceneMode, completed, new List<ulong>());
            };
            return SceneEventProgressStatus.Started;
        }

        public SceneEventProgressStatus UnloadScene(Scene scene)
        {
            if (!manager.IsServer) return SceneEventProgressStatus.ServerOnlyAction;
            return SceneManager.UnloadSceneAsync(scene) == null ? SceneEventProgressStatus.SceneNotLoaded : SceneEventProgressStatus.Started;
        }
    }
}
