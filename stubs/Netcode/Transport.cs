// Stand-in for Unity Transport: UnityTransport (Unity.Netcode.Transports.UTP), the raw relay driver
// (Unity.Networking.Transport, .Relay) and JobHandle (Unity.Jobs), within one process. A driver's connection becomes
// Connected on an update once a driver in this process listens with the host allocation the connection targets.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Jobs;
using Unity.Networking.Transport;
using Unity.Networking.Transport.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;

namespace Unity.Jobs
{
    public struct JobHandle
    {
        internal Action work;
        /// <summary>Runs the scheduled work now.</summary>
        public void Complete() => work?.Invoke();
    }
}

namespace Unity.Networking.Transport
{
    public struct NetworkEndPoint
    {
        /// <summary>Any IPv4 address on any port: the default endpoint.</summary>
        public static NetworkEndPoint AnyIpv4 => default;
    }

    public struct NetworkSettings { internal RelayServerData relay; }

    public struct NetworkConnection
    {
        public enum State { Disconnected, Connecting, Connected }
        internal Link link;
        internal sealed class Link { internal State state = State.Connecting; }
        public bool IsCreated => link != null;
        public int Disconnect(NetworkDriver driver) => driver.Disconnect(this);
    }

    public struct NetworkDriver : IDisposable
    {
        private static readonly List<Driver> listening = new List<Driver>();
        private Driver driver;

        private sealed class Driver
        {
            internal RelayServerData relay;
            internal bool bound, listening, disposed;
            internal readonly List<NetworkConnection.Link> connections = new List<NetworkConnection.Link>();
        }

        public static NetworkDriver Create(NetworkSettings settings) => new NetworkDriver { driver = new Driver { relay = settings.relay } };
        public bool IsCreated => driver != null && !driver.disposed;
        public bool Bound => IsCreated && driver.bound;

        /// <summary>0 on success, -1 when the driver is gone or already bound.</summary>
        public int Bind(NetworkEndPoint endpoint)
        {
            // The endpoint is ignored and the driver is only marked bound, while Unity Transport
            // binds its socket to that endpoint.
            if (!IsCreated || driver.bound) return -1;
            driver.bound = true;
            return 0;
        }

        public int Listen()
        {
            if (!Bound || driver.listening) return -1;
            driver.listening = true;
            listening.Add(driver);
            return 0;
        }

        /// <summary>Connects through the relay to the host of the driver's allocation.</summary>
        public NetworkConnection Connect()
        {
            if (!Bound) return default;
            var link = new NetworkConnection.Link();
            driver.connections.Add(link);
            return new NetworkConnection { link = link };
        }

        public int Disconnect(NetworkConnection connection)
        {
            if (!IsCreated || !driver.connections.Remove(connection.link)) return -1;
            connection.link.state = NetworkConnection.State.Disconnected;
            return 0;
        }

        public NetworkConnection.State GetConnectionState(NetworkConnection connection) =>
            IsCreated && connection.link != null && driver.connections.Contains(connection.link) ? connection.link.state : NetworkConnection.State.Disconnected;

        public JobHandle ScheduleUpdate()
        {
            Driver d = driver;
            // Here the update runs only inside Complete, on the caller's thread, while Unity
            // schedules it as a job that Complete waits for.
            return new JobHandle { work = () => Update(d) };
        }

        private static void Update(Driver d)
        {
            if (d == null || d.disposed) return;
            bool hostListening = d.relay.HostConnectionData != null && listening.Any(l => l.relay.ConnectionData != null && l.relay.ConnectionData.SequenceEqual(d.relay.HostConnectionData));
            foreach (NetworkConnection.Link link in d.connections)
                link.state = hostListening ? NetworkConnection.State.Connected
                    : link.state == NetworkConnection.State.Connected ? NetworkConnection.State.Disconnected : link.state;
        }

        public void Dispose()
        {
            if (!IsCreated) return;
            driver.disposed = true;
            listening.Remove(driver);
            foreach (NetworkConnection.Link link in driver.connections) link.state = NetworkConnection.State.Disconnected;
            driver.connections.Clear();
        }
    }
}

namespace Unity.Networking.Transport.Relay
{
    public struct RelayServerData
    {
        internal byte[] ConnectionData, HostConnectionData;
        /// <summary>
        /// connectionType is ignored and only the connection data are kept, while Unity's
        /// RelayServerData also keeps the relay address, key and allocation id and takes its
        /// protocol from the type.
        /// </summary>
        public RelayServerData(Allocation allocation, string connectionType) { ConnectionData = allocation.ConnectionData; HostConnectionData = null; }
        public RelayServerData(JoinAllocation allocation, string connectionType) { ConnectionData = allocation.ConnectionData; HostConnectionData = allocation.HostConnectionData; }
    }

    public static class RelayParameterExtensions
    {
        public static ref NetworkSettings WithRelayParameters(ref this NetworkSettings settings, ref RelayServerData serverData)
        {
            settings.relay = serverData;
            return ref settings;
        }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        private byte[] connectionData, hostConnectionData;

        public void SetHostRelayData(string ipAddress, ushort port, byte[] allocationIdBytes, byte[] key, byte[] connectionData, bool isSecure = false)
        {
            // Only the connection data are kept here, while Unity's transport also stores the
            // relay address, port, allocation id and key it uses to reach the relay.
            this.connectionData = connectionData;
            hostConnectionData = connectionData;
        }

        public void SetClientRelayData(string ipAddress, ushort port, byte[] allocationIdBytes, byte[] key, byte[] connectionData, byte[] hostConnectionData, bool isSecure = false)
        {
            this.connectionData = connectionData;
            this.hostConnectionData = hostConnectionData;
        }

        /// <summary>Whether this host transport is the one a client transport's relay data points at.</summary>
        internal bool Serves(UnityTransport client) => connectionData != null && client.hostConnectionData != null && connectionData.SequenceEqual(client.hostConnectionData);
    }
}
