// Stand-in for Netcode for GameObjects' NetworkBehaviour, NetworkObject, NetworkVariable<T> and RPC attributes
// (Unity.Netcode) and NetworkTransform (Unity.Netcode.Components). RPC methods are plain method calls: they run
// locally, as they do on a host.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public virtual void OnNetworkSpawn() { }
        public virtual void OnDestroy() { }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public bool SynchronizeTransform = true, SceneMigrationSynchronization = true, SpawnWithObservers = true, AutoObjectParentSync = true;
        [NonSerialized] private NetworkManager manager;
        [NonSerialized] private bool placedInScene, spawned;

        public NetworkManager NetworkManager => manager ?? NetworkManager.Singleton;

        public void Spawn(bool destroyWithScene = false)
        {
            NetworkManager m = NetworkManager;
            if (m == null || !m.IsServer) throw new InvalidOperationException("Only a listening server can spawn a NetworkObject.");
            Spawned(m, false);
        }

        /// <summary>Despawns the object; by default the server then destroys it, as Netcode does.</summary>
        public void Despawn(bool destroy = true)
        {
            if (!spawned) return;
            Unspawn();
            if (destroy) Destroy(gameObject);
        }

        internal void Spawned(NetworkManager m, bool inScene)
        {
            if (spawned) return;
            manager = m; placedInScene = inScene; spawned = true;
            m.SpawnManager.spawned.Add(this);
            foreach (NetworkBehaviour behaviour in GetComponentsInChildren<NetworkBehaviour>(true)) behaviour.OnNetworkSpawn();
        }

        /// <summary>At shutdown objects placed in a scene stay, objects spawned at run time are destroyed.</summary>
        internal void ShutDown()
        {
            bool destroy = !placedInScene;
            Unspawn();
            if (destroy) Destroy(gameObject);
        }

        private void Unspawn()
        {
            manager?.SpawnManager?.spawned.Remove(this);
            manager = null; spawned = false;
        }

        internal override void OnComponentDestroyed() => Unspawn();
    }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        private T value;

        public NetworkVariable(T value = default) { this.value = value; }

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

    [AttributeUsage(AttributeTargets.Method)] public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }

    public struct ServerRpcParams { public ServerRpcReceiveParams Receive; }
    public struct ServerRpcReceiveParams { public ulong SenderClientId; }
}

namespace Unity.Netcode.Components
{
    /// <summary>Keeps a transform in step over the network; in one process there is no other copy to update.</summary>
    public class NetworkTransform : NetworkBehaviour { }
}
