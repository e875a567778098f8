// Stand-in for Unity Relay (Unity.Services.Relay, .Relay.Models), in memory: an allocation gets a join code, and
// joining by that code gives an allocation that carries the host's connection data. The relay server's address is
// this process (127.0.0.1:7777).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay.Models;

namespace Unity.Services.Relay.Models
{
    public class RelayServer
    {
        internal RelayServer(string ipV4, int port) { IpV4 = ipV4; Port = port; }
        public string IpV4 { get; }
        public int Port { get; }
    }

    public class Allocation
    {
        public Guid AllocationId { get; internal set; }
        public byte[] AllocationIdBytes { get; internal set; }
        public byte[] ConnectionData { get; internal set; }
        public byte[] Key { get; internal set; }
        public RelayServer RelayServer { get; internal set; }
    }

    public class JoinAllocation
    {
        public byte[] AllocationIdBytes { get; internal set; }
        public byte[] ConnectionData { get; internal set; }
        public byte[] HostConnectionData { get; internal set; }
        public byte[] Key { get; internal set; }
        public RelayServer RelayServer { get; internal set; }
    }
}

namespace Unity.Services.Relay
{
    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message) { }
    }

    public sealed class RelayService
    {
        private const string joinCodeCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private static readonly RelayServer server = new RelayServer("127.0.0.1", 7777);
        private readonly List<Host> hosts = new List<Host>();

        private sealed class Host { internal Allocation allocation; internal int maxConnections, joined; internal string joinCode; }

        public static RelayService Instance { get; } = new RelayService();

        /// <summary>
        /// The region is ignored and maxConnections is not range-checked, unlike Unity Relay, which
        /// places the allocation in that region and refuses counts above its limit.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null) => ServiceRequest.Run(() =>
        {
            SignedIn();
            Guid id = Guid.NewGuid();
            var allocation = new Allocation { AllocationId = id, AllocationIdBytes = id.ToByteArray(), ConnectionData = RandomNumberGenerator.GetBytes(16), Key = RandomNumberGenerator.GetBytes(64), RelayServer = server };
            hosts.Add(new Host { allocation = allocation, maxConnections = maxConnections });
            return allocation;
        });

        /// <summary>The allocation's join code, made on the first request.</summary>
        public Task<string> GetJoinCodeAsync(Guid allocationId) => ServiceRequest.Run(() =>
        {
            SignedIn();
            Host host = hosts.FirstOrDefault(h => h.allocation.AllocationId == allocationId) ?? throw new RelayServiceException("Allocation not found.");
            while (host.joinCode == null)
            {
                string code = new string(Enumerable.Range(0, 6).Select(_ => joinCodeCharacters[RandomNumberGenerator.GetInt32(joinCodeCharacters.Length)]).ToArray());
                if (hosts.All(h => h.joinCode != code)) host.joinCode = code;
            }
            return host.joinCode;
        });

        /// <summary>Refused for an unknown code or when the host's allocation has no connection left.</summary>
        public Task<JoinAllocation> JoinAllocationAsync(string joinCode) => ServiceRequest.Run(() =>
        {
            SignedIn();
            Host host = hosts.FirstOrDefault(h => h.joinCode != null && string.Equals(h.joinCode, joinCode, StringComparison.OrdinalIgnoreCase))
                ?? throw new RelayServiceException("Join code not found.");
            if (host.joined >= host.maxConnections) throw new RelayServiceException("The allocation is full.");
            host.joined++;
            return new JoinAllocation
            {
                AllocationIdBytes = Guid.NewGuid().ToByteArray(), ConnectionData = RandomNumberGenerator.GetBytes(16), Key = RandomNumberGenerator.GetBytes(64),
                HostConnectionData = host.allocation.ConnectionData, RelayServer = server,
            };
        });

        private static void SignedIn()
        {
            if (AuthenticationService.CurrentPlayerId == null) throw new RelayServiceException("The player is not signed in.");
        }
    }
}
