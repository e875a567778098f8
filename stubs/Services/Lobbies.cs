// Stand-in for Unity Lobby (Unity.Services.Lobbies, .Lobbies.Models): an in-memory lobby store shared by every
// player of this process (the caller is AuthenticationService's current player; see Core.cs for a second player).
// Callers get copies: query results show Public data only; a lobby's players also see Member data, and Private data
// is seen by the host (lobby data) or the player itself (player data). Name filters ignore case. A lobby leaves query
// results 30 s after its host last created, updated or heartbeated it, as an inactive lobby does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Lobbies.Models
{
    public class DataObject
    {
        public enum VisibilityOptions { Public, Member, Private }
        public DataObject(VisibilityOptions visibility, string value = null) { Visibility = visibility; Value = value; }
        public VisibilityOptions Visibility { get; }
        public string Value { get; }
    }

    public class PlayerDataObject
    {
        public enum VisibilityOptions { Public, Member, Private }
        public PlayerDataObject(VisibilityOptions visibility, string value = null) { Visibility = visibility; Value = value; }
        public VisibilityOptions Visibility { get; }
        public string Value { get; }
    }

    public class Player
    {
        internal Player(string id, Dictionary<string, PlayerDataObject> data) { Id = id; Data = data; }
        public string Id { get; }
        public Dictionary<string, PlayerDataObject> Data { get; internal set; }
    }

    public class Lobby
    {
        internal string password;
        internal bool isPrivate;
        internal DateTime lastActive;
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public int AvailableSlots => MaxPlayers - Players.Count;
        public bool HasPassword { get; internal set; }
        public string HostId { get; internal set; }
        public DateTime Created { get; internal set; }
        public Dictionary<string, DataObject> Data { get; internal set; }
        public List<Player> Players { get; internal set; } = new List<Player>();
    }

    public class QueryFilter
    {
        /// <summary>
        /// Only Name is offered here, while Unity's QueryFilter also filters on fields such as
        /// AvailableSlots with comparisons such as GT and LT.
        /// </summary>
        public enum FieldOptions { Name }
        public enum OpOptions { EQ, CONTAINS }
        private readonly string value;
        private readonly OpOptions op;
        /// <summary>Name is the one field there is.</summary>
        public QueryFilter(FieldOptions field, string value, OpOptions op) { this.value = value; this.op = op; }

        internal bool Matches(Lobby lobby) => op == OpOptions.EQ
            ? string.Equals(lobby.Name, value, StringComparison.OrdinalIgnoreCase)
            : lobby.Name.Contains(value ?? "", StringComparison.OrdinalIgnoreCase);
    }

    public class QueryOrder
    {
        public enum FieldOptions { Name }
        internal readonly bool asc;
        /// <summary>Name is the one field there is.</summary>
        public QueryOrder(bool asc, FieldOptions field) { this.asc = asc; }
    }

    public class QueryResponse
    {
        public List<Lobby> Results { get; internal set; }
    }
}

namespace Unity.Services.Lobbies
{
    public class CreateLobbyOptions
    {
        public bool? IsPrivate { get; set; }
        public string Password { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class JoinLobbyByIdOptions { public string Password { get; set; } }
    public class UpdateLobbyOptions { public Dictionary<string, DataObject> Data { get; set; } }
    public class UpdatePlayerOptions { public Dictionary<string, PlayerDataObject> Data { get; set; } }

    public class QueryLobbiesOptions
    {
        public int Count { get; set; } = 10;
        public List<QueryFilter> Filters { get; set; }
        public List<QueryOrder> Order { get; set; }
    }

    /// <summary>
    /// Only a message is carried here, while Unity's LobbyServiceException also has a Reason, such
    /// as LobbyNotFound or LobbyFull, that tells failures apart.
    /// </summary>
    public class LobbyServiceException : Exception
    {
        public LobbyServiceException(string message) : base(message) { }
    }

    public sealed class LobbyService
    {
        private const double activeSeconds = 30;
        private readonly List<Lobby> lobbies = new List<Lobby>();

        public static LobbyService Instance { get; } = new LobbyService();

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options = null) => ServiceRequest.Run(() =>
        {
            string me = Me();
            // Any password is accepted here, while Unity's Lobby service refuses one shorter than
            // 8 or longer than 64 characters.
            var lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString("N"), Name = lobbyName, MaxPlayers = maxPlayers, HostId = me, Created = DateTime.UtcNow,
                isPrivate = options?.IsPrivate ?? false, password = options?.Password, HasPassword = options?.Password != null,
                Data = options?.Data == null ? null : new Dictionary<string, DataObject>(options.Data),
            };
            lobby.lastActive = lobby.Created;
            lobby.Players.Add(new Player(me, null));
            lobbies.Add(lobby);
            return View(lobby, me);
        });

        /// <summary>
        /// No rate limit applies here, while Unity's Lobby service refuses queries that come too
        /// often with a rate-limit error.
        /// </summary>
        public Task<QueryResponse> QueryLobbiesAsync(QueryLobbiesOptions options = null) => ServiceRequest.Run(() =>
        {
            Me();
            options ??= new QueryLobbiesOptions();
            IEnumerable<Lobby> found = lobbies.Where(l => !l.isPrivate && (DateTime.UtcNow - l.lastActive).TotalSeconds < activeSeconds);
            foreach (QueryFilter filter in options.Filters ?? new List<QueryFilter>()) found = found.Where(filter.Matches);
            // The first order is the main one: sorting by the last order first keeps it, the sort being stable.
            foreach (QueryOrder order in Enumerable.Reverse(options.Order ?? new List<QueryOrder>()))
                found = order.asc ? found.OrderBy(l => l.Name, StringComparer.OrdinalIgnoreCase) : found.OrderByDescending(l => l.Name, StringComparer.OrdinalIgnoreCase);
            return new QueryResponse { Results = found.Take(options.Count).Select(l => View(l, null)).ToList() };
        });

        /// <summary>Adds the player last; refused for an unknown id, a wrong password or a full lobby.</summary>
        public Task<Lobby> JoinLobbyByIdAsync(string lobbyId, JoinLobbyByIdOptions options = null) => ServiceRequest.Run(() =>
        {
            string me = Me();
            Lobby lobby = Find(lobbyId);
            if (lobby.Players.Any(p => p.Id == me)) return View(lobby, me);
            if (lobby.password != null && lobby.password != options?.Password) throw new LobbyServiceException("Incorrect password.");
            if (lobby.Players.Count >= lobby.MaxPlayers) throw new LobbyServiceException("The lobby is full.");
            lobby.Players.Add(new Player(me, null));
            return View(lobby, me);
        });

        public Task<Lobby> GetLobbyAsync(string lobbyId) => ServiceRequest.Run(() =>
        {
            string me = Me();
            return View(Member(Find(lobbyId), me), me);
        });

        public Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options) => ServiceRequest.Run(() =>
        {
            string me = Me();
            Lobby lobby = Host(Find(lobbyId), me);
            if (options?.Data != null)
            {
                lobby.Data ??= new Dictionary<string, DataObject>();
                foreach (KeyValuePair<string, DataObject> entry in options.Data) lobby.Data[entry.Key] = entry.Value;
            }
            lobby.lastActive = DateTime.UtcNow;
            return View(lobby, me);
        });

        public Task<Lobby> UpdatePlayerAsync(string lobbyId, string playerId, UpdatePlayerOptions options) => ServiceRequest.Run(() =>
        {
            string me = Me();
            Lobby lobby = Find(lobbyId);
            Player player = lobby.Players.FirstOrDefault(p => p.Id == playerId) ?? throw new LobbyServiceException("The player is not in the lobby.");
            if (playerId != me) throw new LobbyServiceException("Only a player can update its own data.");
            if (options?.Data != null)
            {
                player.Data ??= new Dictionary<string, PlayerDataObject>();
                foreach (KeyValuePair<string, PlayerDataObject> entry in options.Data) player.Data[entry.Key] = entry.Value;
            }
            return View(lobby, me);
        });

        /// <summary>The host may remove anyone, a player itself; a removed host hands over to the next player.</summary>
        public Task RemovePlayerAsync(string lobbyId, string playerId) => ServiceRequest.Run(() =>
        {
            string me = Me();
            Lobby lobby = Find(lobbyId);
            if (me != playerId && me != lobby.HostId) throw new LobbyServiceException("Only the host can remove another player.");
            if (lobby.Players.RemoveAll(p => p.Id == playerId) == 0) throw new LobbyServiceException("The player is not in the lobby.");
            if (lobby.Players.Count == 0) lobbies.Remove(lobby);
            else if (playerId == lobby.HostId) lobby.HostId = lobby.Players[0].Id;
        });

        public Task DeleteLobbyAsync(string lobbyId) => ServiceRequest.Run(() => { lobbies.Remove(Host(Find(lobbyId), Me())); });

        public Task SendHeartbeatPingAsync(string lobbyId) => ServiceRequest.Run(() => { Host(Find(lobbyId), Me()).lastActive = DateTime.UtcNow; });

        private static string Me() => AuthenticationService.CurrentPlayerId ?? throw new LobbyServiceException("The player is not signed in.");
        private Lobby Find(string lobbyId) => lobbies.FirstOrDefault(l => l.Id == lobbyId) ?? throw new LobbyServiceException("Lobby not found.");
        private static Lobby Member(Lobby lobby, string me) => lobby.Players.Any(p => p.Id == me) ? lobby : throw new LobbyServiceException("The player is not a member of the lobby.");
        private static Lobby Host(Lobby lobby, string me) => lobby.HostId == me ? lobby : throw new LobbyServiceException("Only the host can do this.");

        /// <summary>A copy of the lobby with the data the viewer may see.</summary>
        private static Lobby View(Lobby lobby, string viewer)
        {
            bool member = lobby.Players.Any(p => p.Id == viewer);
            return new Lobby
            {
                Id = lobby.Id, Name = lobby.Name, MaxPlayers = lobby.MaxPlayers, HostId = lobby.HostId, Created = lobby.Created, HasPassword = lobby.HasPassword,
                Data = Visible(lobby.Data, d => d.Visibility == DataObject.VisibilityOptions.Public
                    || member && d.Visibility == DataObject.VisibilityOptions.Member || viewer == lobby.HostId),
                Players = lobby.Players.Select(p => new Player(p.Id, Visible(p.Data, d => d.Visibility == PlayerDataObject.VisibilityOptions.Public
                    || member && d.Visibility == PlayerDataObject.VisibilityOptions.Member || viewer == p.Id))).ToList(),
            };
        }

        private static Dictionary<string, T> Visible<T>(Dictionary<string, T> data, Func<T, bool> shown) =>
            data?.Where(entry => shown(entry.Value)).ToDictionary(entry => entry.Key, entry => entry.Value);
    }
}
