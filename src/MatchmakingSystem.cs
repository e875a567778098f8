using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Unity.Collections;
using Unity.Networking.Transport;
using Unity.Networking.Transport.Relay;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;

/// <summary>
/// Handles authenticating and starting online and local games.
/// <c>IsHostClient</c> and <c>IsJoiningClient</c> determine whether the player is the host of the online match or the
/// player that joined.<br/>
/// <c>IsOnline</c> determines whether the player is playing online or locally.<br/>
/// The "Relay" in relay join code means the intermediary server that allows online players to connect with one another
/// without having to directly connect to each other. Thus it's also used in many of this program's method and variable
/// names.
/// </summary>
public class MatchmakingSystem : NetworkBehaviour
{
    /// <summary>
    /// The current instance of this class.
    /// </summary>
    public static MatchmakingSystem Singleton { get; private set; } = null;
    /// <summary>
    /// The ID assigned to this player when authenticating with UGS.
    /// </summary>
    public string PlayerId { get; private set; } = "";
    /// <summary>
    /// Whether the match is going to be played over the Internet or locally.
    /// </summary>
    public static bool IsOnline { get; private set; } = false;
    /// <summary>
    /// Whether the player is the host of the online match (be it through a local or as a client), or is not online.
    /// </summary>
    public static bool IsHostClient { get; private set; } = false;
    /// <summary>
    /// Whether the player joined an online match or is not online.
    /// </summary>
    public static bool IsJoiningClient { get; private set; } = false;
    /// <summary>
    /// The minimum number of players needed for a match.
    /// </summary>
    public static int MinimumGamePlayers
    {
        get
        {
            return minimumGamePlayers;
        }
        private set
        {
        }
    }
    /// <summary>
    /// The maximum number of players within a match.
    /// </summary>
    public static int MaximumGamePlayers
    {
        get
        {
            return maximumGamePlayers;
        }
        private set
        {
        }
    }
    /// <summary>
    /// The current version of the game as a number.
    /// </summary>
    public static float GameVersion
    {
        get
        {
            return gameVersionInt;
        }
        private set
        {
        }
    }
    /// <summary>
    /// The network ID used for unassigned and default network IDs.
    /// </summary>
    public static ulong DefaultPlayerNetworkId { get; private set; } = 100000;
    /// <summary>
    /// The number of the order in which the player joined the lobby. The first being zero and so on.
    /// </summary>
    public int PlayerIndex { get; private set; } = 0;
    /// <summary>
    /// The network ID assigned to the player. Not to be mistaken with player ID.
    /// </summary>
    public ulong PlayerNetworkId { get; private set; } = DefaultPlayerNetworkId;
    /// <summary>
    /// Whether the game is going to a new scene.
    /// </summary>
    public bool IsLoading { get; private set; } = false;
    /// <summary>
    /// Whether multiple scenes and the loading screen are open because a location isn't ready to appear but the loading
    /// screen's animation has finished.<br/>
    /// True if the loading screen is in the background when a player is joining a lobby.
    /// Not just loading screen, basically means <c>IsLoading</c> is true and more than one scene is open.
    /// </summary>
    public bool IsLoadingInBackground { get; private set; } = false;
    /// <summary>
    /// Whether the game is in the process of unloading a scene.
    /// </summary>
    public bool IsUnloadingAScene { get; private set; } = false;
    /// <summary>
    /// The delegate for when a player wants to leave the lobby.
    /// </summary>
    /// <param name="clientsNetworkID">The network ID of the player to remove.</param>
    public delegate void DisconnectEvent(ulong clientsNetworkID);
    /// <summary>
    /// The event for when a player decides to leave the lobby.
    /// </summary>
    public DisconnectEvent DisconnectClient { get; set; } = null;
    /// <summary>
    /// The number of clients connected to the lobby, excluding host and local client, and additional clients that
    /// haven't been updated (client connect \ disconnect registering bug).
    /// </summary>
    public int ConnectedClients { get; private set; } = 0;
    /// <summary>
    /// The minimum number of other connected players required to begin an online match.
    /// </summary>
    public int MinimumConnectedPlayers { get; private set; } = minimumGamePlayers - 1 < 0 ? 0 : minimumGamePlayers - 1;
    /// <summary>
    /// The current version of the game.
    /// </summary>
    private const string gameVersionString = "v0.362";
    /// <summary>
    /// The current version of the game as an integer.
    /// </summary>
    private const int gameVersionInt = 362 * 10;
    /// <summary>
    /// The data key for changing the lobby's data through UGS.
    /// </summary>
    private const string gameVersionKey = "Game Version";
    /// <summary>
    /// The data key for the versions a lobby is compatible with.
    /// </summary>
    private const string previousCompatibleVersionsKey = "Previous Compatible Versions";
    /// <summary>
    /// Whether the player is currently being authenticated.
    /// </summary>
    private bool authenticationInProgress = false;
    /// <summary>
    /// The data key for changing the lobby's data through UGS.
    /// </summary>
    private string relayJoinCodeKey = "Unity Relay Join Code";
    /// <summary>
    /// The networking data.
    /// </summary>
    private UnityTransport transport = null;
    /// <summary>
    /// The data that allows the host to send data to clients.
    /// </summary>
    private NetworkConnection hostClientConnection = default;
    /// <summary>
    /// The driver that the host attached to their instance of the game.
    /// </summary>
    private NetworkDriver hostClientDriver = default;
    /// <summary>
    /// The data that allows the joining client to send data to the host.
    /// </summary>
    private NetworkConnection joiningClientConnection = default;
    /// <summary>
    /// The driver that the joining client attached to their instance of the game.
    /// </summary>
    private NetworkDriver joiningClientDriver = default;
    /// <summary>
    /// This is the time that has passed since connecting to a lobby.
    /// </summary>
    private float timeConnectedToTheLobby = 0f;
    /// <summary>
    /// The amount of time in seconds before event queue error may be thrown for not finidhing the scene happily.
    /// Although rare, different settings across different devices may reproduce this error.
    /// </summary>
    private float safeTime = 3f;
    /// <summary>
    /// For interacting with this scene's GameLobby.
    /// </summary>
    private GameLobby gameLobby = null;
    /// <summary>
    /// The maximum number of players allowed within a single lobby.
    /// </summary>
    [SerializeField, Tooltip("The maximum number of players allowed within a single lobby.")] [Range(1, 2)]
    private int maximumLobbyPlayers = 2;
    /// <summary>
    /// Whether the player is in the process of leaving an online match.
    /// </summary>
    private bool isDisconnecting = false;
    /// <summary>
    /// Game Verions that this verion is compatible with in ints
    /// </summary>
    int[] previousCompatibleVersions = new int[0];
    /// <summary>
    /// The scene for the game's main menu.
    /// </summary>
    [SerializeField, Tooltip("The scene for the game's main menu.")]
    private string mainMenuScene = "";
    /// <summary>
    /// The scene in which the players will play the game.
    /// </summary>
    [SerializeField, Tooltip("The scene in which the players will play the game.")]
    private string gameplayScene = "";
    /// <summary>
    /// All the scenes that are waiting to be unloaded.
    /// Key: Scene to unload, Value: new scene to load in its place.
    /// </summary>
    private List<KeyValuePair<Scene, string>> scenesToUnload = new List<KeyValuePair<Scene, string>>();
    /// <summary>
    /// Invoked <c>OnMatchStart()</c>.
    /// </summary>
    private UnityEvent matchStartingEvent = new UnityEvent();
    /// <summary>
    /// Invoked <c>OnDisconnect()</c>.
    /// </summary>
    private UnityEvent disconnectEvent = new UnityEvent();
    /// <summary>
    /// True if event callbacks have been subscribed to.
    /// </summary>
    private bool eventCallbacksRegistered = false;
    /// <summary>
    /// True if network callbacks have been subscribed to.
    /// </summary>
    private bool networkCallbacksRegistered = false;
    /// <summary>
    /// The wait time before allowing lobbies to be queried again.
    /// </summary>
    private float queryLobbiesCooldown = 0f;
    /// <summary>
    /// The maximum time to wait between lobby queries.
    /// </summary>
    private float maximumQueryLobbiesCooldown = 1.5f;
    /// <summary>
    /// For interacting with this scene's e lobby menu object.
    /// </summary>
    private LobbyMenu lobbyMenu = null;
    /// <summary>
    /// For interacting with this scene's error message object.
    /// </summary>
    private ErrorMessage errorMessage = null;
    /// <summary>
    /// For interacting with this scene's loading screen object.
    /// </summary>
    private LoadingScreen loadingScreen = null;
    /// <summary>
    /// For interacting with the game manager.
    /// </summary>
    private GameManager gameManager = null;

    private static int minimumGamePlayers = 2;
    private static int maximumGamePlayers = 2;
    /// <summary>
    /// Calls custom methods when this object is being <c>Destroy()ed</c>.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        // A duplicate destroyed in Awake never set DisconnectClient.
        DisconnectClient?.Invoke(PlayerNetworkId);
    }
    /// <summary>
    /// Allows other scripts to call a method when the player has pressed the play (start match) button.
    /// </summary>
    /// <param name="callback">The method that will be called.</param>
    public void SubscribeToMatchStartingEvent(UnityAction callback)
    {
        matchStartingEvent.AddListener(callback);
    }
    /// <summary>
    /// Allows other scripts to no longer call a method when the player has pressed the play (start match) button.
    /// </summary>
    /// <param name="callback">The method that will no longer be called.</param>
    public void UnsubscribeFromMatchStartingEvent(UnityAction callback)
    {
        matchStartingEvent.RemoveListener(callback);
    }
    /// <summary>
    /// Allows other scripts to call a method when the player has left a lobby.
    /// </summary>
    /// <param name="callback">The method that will be called.</param>
    public void SubscribeToDisconnect(UnityAction callback)
    {
        disconnectEvent.AddListener(callback);
    }
    /// <summary>
    /// Initiates the process of starting a local match.
    /// </summary>
    public async void PlayLocalMatch()
    {
        if (gameLobby.HostingInProgress || gameLobby.JoiningInProgress)
        {
            errorMessage.SetMessage("Please leave the current lobby before starting a local match.");
            return;
        }
        DisconnectClient(PlayerNetworkId);
        await LoadScene(gameplayScene, LoadSceneMode.Single, false);
    }
    /// <summary>
    /// Initiates the process of starting an online match.
    /// </summary>
    public async void PlayOnlineMatch()
    {
        if (!IsHostClient || ConnectedClients < MinimumConnectedPlayers)
        {
            return;
        }
        await LoadScene(gameplayScene, LoadSceneMode.Single, false);
    }
    /// <summary>
    /// Authenticates this player with UGS.
    /// </summary>
    /// <returns>True, indicating this player has been authenticated.</returns>
    public async Task<bool> Authenticate()
    {
        // A non-empty PlayerId means an earlier call finished signing in, so the services are not
        // initialised again.
        if (PlayerId != "")
        {
            return true;
        }
        // A second caller while sign-in is still running gets false rather than waiting, so
        // callers must be ready to retry.
        if (authenticationInProgress)
        {
            return false;
        }
        authenticationInProgress = true;
        InitializationOptions initializationOptions = new InitializationOptions();
        // The environment name is derived from the version integer, so each build signs into its
        // own services environment; with gameVersionInt at 3620 this is "production-v0-3620".
        initializationOptions.SetEnvironmentName("production-v0-" + gameVersionInt);
       
        try
        {
            if (UnityServices.State == ServicesInitializationState.Uninitialized)
            {
                await UnityServices.InitializeAsync(initializationOptions);
            }
            if (AuthenticationService.Instance == null)
            {
                authenticationInProgress = false;
                return false;
            }
            if (!AuthenticationService.Instance.IsSignedIn) await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }
        catch
        {
            // Any initialisation or sign-in failure is reported as this version no longer being
            // supported, and the in-progress flag is cleared so a later call can try again.
            errorMessage.SetMessage("Oh no! Sorry, v0.362 no longer supports online multiplayer. Please update to a newer version if available.");
            authenticationInProgress = false;
            return false;
        }
        PlayerId = AuthenticationService.Instance.PlayerId;
        authenticationInProgress = false;
        return true;
    }
    /// <summary>
    /// Creates a new lobby and host's local client.
    /// </summary>
    /// <param name="lobbyName">The lobby's name.</param>
    /// <param name="lobbyPassword">The password for who wants to join the lobby.</param>
    /// <returns>A new lobby instance.</returns>
    public async Task<Lobby> HostGame(string lobbyName, string lobbyPassword)
    {
        if (gameLobby.ConnectedLobby != null)
        {
            return gameLobby.ConnectedLobby;
        }
        if (string.IsNullOrEmpty(lobbyName))
        {
            return null;    
        }
        List<Lobby> openLobbies = await SearchForLobby(lobbyName, QueryFilter.OpOptions.EQ);
        foreach (Lobby openLobby in openLobbies)
        {
            if (openLobby.Name.ToLower() == lobbyName.ToLower()) // Prevent spam
            {
                errorMessage.SetMessage("The name is being used by another lobby. Please enter a different lobby name.");
                lobbyMenu.StartCreateLobbyCooldown();
                return null;
            }
        }
        openLobbies.Clear();
        // The relay allocation is sized by maximumLobbyPlayers, the same value passed to
        // CreateLobbyAsync, so both limits stay equal.
        Allocation hostAllocation = await RelayService.Instance.CreateAllocationAsync(maximumLobbyPlayers);
        RelayServerData relayServerData = new RelayServerData(hostAllocation, "udp");
        
        // Why can't I pass 'lobby data' to this?
        NetworkSettings settings = new NetworkSettings();
        settings.WithRelayParameters(ref relayServerData);
        // Any driver left from an earlier host or join is disposed before a new one is created, so
        // a player only ever holds one relay driver.
        DisposeNetworkDriverData();
        hostClientDriver = NetworkDriver.Create(settings);
        // A non-zero result from Bind or Listen means the driver could not open, and the host
        // returns null before any lobby is created.
        if (hostClientDriver.Bind(NetworkEndPoint.AnyIpv4) != 0)
        {
            return null;
        }
        if (hostClientDriver.Listen() != 0)
        {
            return null;
        }
        string relayJoinCode = await RelayService.Instance.GetJoinCodeAsync(hostAllocation.AllocationId);
        CreateLobbyOptions hostingOptions = new CreateLobbyOptions
        {
            IsPrivate = false
        };
        // An empty password leaves the lobby open, because the password option is only set when
        // text was entered.
        if (lobbyPassword != "")
        {
            hostingOptions.Password = lobbyPassword;
        }
        string previousCompatibleVersionsList = "";
        foreach (int previousVersion in previousCompatibleVersions)
        {
            // The compatible versions are stored as one space-separated string; for versions 3600
            // and 3610 it reads "3600 3610 ".
            previousCompatibleVersionsList += previousVersion + " ";
        }
        hostingOptions.Data = new Dictionary<string, DataObject>()
        {
            { relayJoinCodeKey, new DataObject(DataObject.VisibilityOptions.Member, relayJoinCode) },
            { gameVersionKey, new DataObject(DataObject.VisibilityOptions.Public, gameVersionInt.ToString()) },
            { previousCompatibleVersionsKey, new DataObject(DataObject.VisibilityOptions.Public, previousCompatibleVersionsList) }
        };
        Lobby lobby = await LobbyService.Instance.CreateLobbyAsync(lobbyName, maximumLobbyPlayers, hostingOptions);
        if (lobby == null)
        {
            return null;
        }
        // A second search after creating the lobby catches a lobby with the same name that was
        // made at the same moment and missed by the first search.
        openLobbies = await SearchForLobby(lobbyName, QueryFilter.OpOptions.EQ);
        foreach (Lobby openLobby in openLobbies)
        {
            if (openLobby.Id == lobby.Id) // Skip created lobby
            {
                continue;
            }
            // Of two lobbies with the same name, the one created later is dropped, so only one of
            // the racing hosts keeps its lobby.
            if (openLobby.Name.ToLower() == lobbyName.ToLower() && lobby.Created >= openLobby.Created) // Prevent spam (Created lobbies may not be spotted fast enough by other new lobbies)
            {
                DisconnectClient(PlayerNetworkId);
                // Not online yet, so the disconnect above leaves the new lobby and driver alone.
                DisposeNetworkDriverData();
                await LobbyService.Instance.DeleteLobbyAsync(lobby.Id);
                errorMessage.SetMessage("A different lobby was just created with the same name. Please enter a different lobby name.");
                lobbyMenu.StartCreateLobbyCooldown();
                return null;
            }
        }
        // The heartbeat is sent every 20 seconds so the lobby service does not time the lobby out
        // while the host waits in menus.
        StartCoroutine(HeartbeatLobbyCoroutine(lobby.Id, 20));
        // The transport is given the same allocation as the driver, so NetworkManager starts the
        // host over the relay.
        transport.SetHostRelayData(hostAllocation.RelayServer.IpV4, (ushort)hostAllocation.RelayServer.Port, hostAllocation.AllocationIdBytes, hostAllocation.Key, hostAllocation.ConnectionData, false);
        if (NetworkManager && !NetworkManager.IsHost)
        {
            NetworkManager.StartHost();
        }
        IsHostClient = true;
        IsOnline = true;
        PlayerIndex = 0;
        InitialiseNetworkVariables();
        timeConnectedToTheLobby = 0;
        return lobby;
    }

    public async Task<List<Lobby>> SearchForLobby(string lobbyName, QueryFilter.OpOptions nameQueryFilter)
    {
        QueryLobbiesOptions lobbyQueryOptions = new QueryLobbiesOptions
        {
            Count = 3, // Only using 3 in the code anyway
            Filters = new List<QueryFilter>()
            {
                new QueryFilter(QueryFilter.FieldOptions.Name, lobbyName, nameQueryFilter)
            },
            Order = new List<QueryOrder>()
            {
                new QueryOrder(false, QueryOrder.FieldOptions.Name)
            }
        };
        // Queries wait in 500 ms steps until the cooldown that Update counts down has run out,
        // which spaces out calls to the lobby service.
        while (queryLobbiesCooldown > 0)
        {
            await Task.Delay(500);
        }
        QueryResponse openLobbies = await LobbyService.Instance.QueryLobbiesAsync(lobbyQueryOptions);
        // The cooldown is set again after every query, so there are at least 1.5 seconds between
        // two searches.
        queryLobbiesCooldown = maximumQueryLobbiesCooldown;
        for (int i = 0; i < openLobbies.Results.Count; i++)
        {
            if (openLobbies.Results[i].Data == null) // If is there no lobby data?
            {
                // Each removal steps the index back by one so the entry that moves into this slot
                // is still checked.
                openLobbies.Results.Remove(openLobbies.Results[i]);
                i--;
                continue;
            }
            // Lobbies flagged for deletion are left out even though the service still lists them.
            if (openLobbies.Results[i].Data.ContainsKey(gameLobby.MarkedForDeletionKey) && openLobbies.Results[i].Data[gameLobby.MarkedForDeletionKey].Value == true.ToString()) // If lobby marked for deletion (UGS bug)
            {
                openLobbies.Results.Remove(openLobbies.Results[i]);
                i--;
                continue;
            }
            if (!openLobbies.Results[i].Data.ContainsKey(gameVersionKey) || string.IsNullOrEmpty(openLobbies.Results[i].Data[gameVersionKey].Value)) // Is lobby version data incomplete?
            {
                openLobbies.Results.Remove(openLobbies.Results[i]);
                i--;
                continue;
            }
            int lobbyVersion = gameLobby.ConvertStringToInt(openLobbies.Results[i].Data[gameVersionKey].Value);
            // A version mismatch is accepted if either side lists the other's version as
            // compatible.
            if (lobbyVersion != gameVersionInt) // Is lobby version mismatch?
            {
                // Can this player connect to a player with this older version?
                bool isCompatible = previousCompatibleVersions != null && previousCompatibleVersions.Contains(lobbyVersion);
                // Can the lobby's host connect to a player with this version?
                if (!isCompatible && openLobbies.Results[i].Data.ContainsKey(previousCompatibleVersionsKey))
                {
                    // The host's list is matched with a text Contains check on the space-separated
                    // string rather than number by number.
                    isCompatible = openLobbies.Results[i].Data[previousCompatibleVersionsKey].Value.Contains(gameVersionInt.ToString());
                }
                if (!isCompatible)
                {
                    // Lobby is NOT compatible
                    if (lobbyVersion > gameVersionInt)
                    {
                        // This message is only shown when the lobby is newer than this build;
                        // older lobbies are removed without a message.
                        errorMessage.SetMessage("Game version: " + gameVersionString + " is outdated. Please update the game at: github.com/welvivex/4-in-a-row, or try hosting a lobby if you're playing with a friend.");
                    }
                    openLobbies.Results.Remove(openLobbies.Results[i]);
                    i--;
                }
            }
        }
        return openLobbies.Results;
    }

    public async Task<Lobby> JoinGame(string lobbyId, string lobbyName, string lobbyPassword)
    {
        // Any current connection is dropped before a search, so joining always starts from a clean
        // network state.
        DisconnectClient(PlayerNetworkId);
        List<Lobby> lobbySearchResults = await SearchForLobby(lobbyName, QueryFilter.OpOptions.EQ);
        if (lobbySearchResults.Count == 0)
        {
            errorMessage.SetMessage("The selected lobby can no longer be found. Please select a different lobby to join.");
            return null;
        }
        // Search results are sorted by name and filtered by exact name, so the first result is
        // compared with the chosen lobby id to spot a lobby that was replaced.
        if (lobbySearchResults[0].Id != lobbyId)
        {
            errorMessage.SetMessage("The selected lobby has closed but a new one has opened with the same name. Please refresh the search results.");
            return null;
        }
        // A full lobby is refused here before asking the service to join.
        if (lobbySearchResults[0].AvailableSlots == 0)
        {
            errorMessage.SetMessage("The selected lobby can't be joined because it has reached its maximum player capacity.");
            return null;
        }
        JoinLobbyByIdOptions joinOptions = new JoinLobbyByIdOptions();
        if (lobbyPassword != "")
        {
            joinOptions.Password = lobbyPassword;
        }
        Lobby lobby = null;
        try
        {
            lobby = await LobbyService.Instance.JoinLobbyByIdAsync(lobbyId, joinOptions);
        }
        catch
        {
            // Any failed join is reported as a wrong password, whatever the service error was.
            errorMessage.SetMessage("Failed to join lobby: " + lobbyName + " because the password \"" + lobbyPassword + "\" is incorrect.");
            return null;
        }
        if (lobby == null)
        {
            return null;
        }
        if (lobby.Data != null)
        {
            if (lobby.Data.ContainsKey(gameLobby.MarkedForDeletionKey) && lobby.Data[gameLobby.MarkedForDeletionKey].Value == true.ToString()) // Is lobby marked for deletion?
            {
                return null;
            }
        }
        // The relay join code is kept with Member visibility, so it can only be read from the
        // lobby returned after a successful join.
        JoinAllocation playerAllocation = await RelayService.Instance.JoinAllocationAsync(lobby.Data[relayJoinCodeKey].Value);
        RelayServerData relayServerData = new RelayServerData(playerAllocation, "udp");

        // Why can't I pass 'lobby data' to this?
        NetworkSettings settings = new NetworkSettings();
        settings.WithRelayParameters(ref relayServerData);
        DisposeNetworkDriverData();
        joiningClientDriver = NetworkDriver.Create(settings);
        if (joiningClientDriver.Bind(NetworkEndPoint.AnyIpv4) != 0)
        {
            return null;
        }
        joiningClientConnection = joiningClientDriver.Connect();
        transport.SetClientRelayData(playerAllocation.RelayServer.IpV4, (ushort)playerAllocation.RelayServer.Port, playerAllocation.AllocationIdBytes, playerAllocation.Key, playerAllocation.ConnectionData, playerAllocation.HostConnectionData, false);
        if (NetworkManager && !NetworkManager.IsClient)
        {
            NetworkManager.StartClient();
        }
        IsJoiningClient = true;
        IsOnline = true;
        // The index is counted from zero; with two players in the lobby, the joining player gets
        // index 1.
        PlayerIndex = lobby.Players.Count - 1; // First player has an index of 0
        InitialiseNetworkVariables();
        timeConnectedToTheLobby = 0;
        return lobby;
    }
    /// <summary>
    /// Loads this game's main menu scene.
    /// </summary>
    /// <param name="disconnectFromLobby">Whether the player should disconnect from the lobby when the main menu loads.</param>
    /// <param name="loadMode">Whether this scene will play as over top of all currently loaded scenes (single), or load
    /// in the background (additive) for operations like hosting lobbies.</param>
    /// <param name="unloadWhenReplaced">Whether this scene will unload once another scene overwrites it.</param>
    /// <returns>Done.</returns>
    public async Task LoadMainMenu(bool disconnectFromLobby, LoadSceneMode loadMode, bool unloadWhenReplaced)
    {
        // The disconnect only runs when both conditions hold; a local player never calls it here.
        if (IsOnline && disconnectFromLobby)
        {
            DisconnectClient(PlayerNetworkId);
        }
        await LoadScene(mainMenuScene, loadMode, unloadWhenReplaced);
    }
    /// <summary>
    /// Leaves the online match (local players need to leave the lobby via the lobby menu). Mainly meant for UI.
    /// </summary>
    public async void CloseGameplayScene()
    {
        // Used for the close game over canvas button and matchmaking disconnect event
        if (IsLoading || IsLoadingInBackground || IsUnloadingAScene || !gameManager.OnlineMatch)
        {
            return;
        }
        Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
        // With only one scene open there is no overlay scene to unload, so the main menu is loaded
        // instead.
        if (SceneManager.sceneCount == 1)
        {
            LoadMainMenu(true, LoadSceneMode.Single, false);
            return;
        }
        IsUnloadingAScene = true;
        await WaitForLoadingScreenToOpen(); // No system for error handling so for brief moment game scene shows
        await SceneManager.UnloadSceneAsync("Kinectris");
        IsUnloadingAScene = false;
    }
    private void Awake()
    {
        // A second instance is destroyed so that only one survives scene changes, except during a
        // soft restart, when the duplicate is kept.
        if (Singleton && Singleton != this)
        {
            if (SoftRestart.Restarting)
            {
                return;
            }
            Destroy(gameObject);
        }
        else
        {
            Singleton = this;
            FindComponents();
            // DisconnectClient is set here, before other methods call it, and points at
            // Disconnect.
            DisconnectClient = Disconnect;
            // The flag stops Awake, which is also called from SceneLoadEventCompleted, from adding
            // the scene callbacks twice.
            if (!eventCallbacksRegistered)
            {
                SceneManager.sceneLoaded += SceneLoadEventCompleted; // Multi-function
                if (gameLobby != null)
                {
                    gameLobby.SubscribeToClientDisconnected(Disconnect);
                }
                eventCallbacksRegistered = true;
            }
            if (lobbyMenu != null)
            {
                lobbyMenu.DisplayConnectedLobby();
            }
            DontDestroyOnLoad(gameObject); // All players need this, keep active for multiple matches and don't add duplicates
        }
    }
    private void Start()
    {
        if (gameLobby.ConnectedLobby == null)
        {
            MatchSettings.ToggleMenu(false);
        }
    }
    private void Update()
    {
        if (queryLobbiesCooldown > 0)
        {
            queryLobbiesCooldown -= Time.deltaTime;
        }
        // The timer stops once it passes safeTime, so it only shows whether the player has been
        // connected for longer than that.
        if (timeConnectedToTheLobby < safeTime)
        {
            timeConnectedToTheLobby += Time.deltaTime;
        }
        PreventResettingEventQueueError();
    }
    private void LateUpdate()
    {
        // Relay drivers are pumped once per frame after other updates, so their connections stay
        // serviced.
        UpdateClient();
    }
    private void FindComponents()
    {
        if (!transport)
        {
            transport = FindAnyObjectByType<UnityTransport>();
        }
        if (!gameLobby)
        {
            gameLobby = GameLobby.Singleton == null ? FindAnyObjectByType<GameLobby>() : GameLobby.Singleton;
        }
        if (!lobbyMenu)
        {
            lobbyMenu = FindAnyObjectByType<LobbyMenu>(FindObjectsInactive.Include);
        }
        if (!errorMessage)
        {
            errorMessage = ErrorMessage.Singleton == null ? FindAnyObjectByType<ErrorMessage>() : ErrorMessage.Singleton;
        }
        if (!loadingScreen)
        {
            loadingScreen = LoadingScreen.Singleton == null ? FindAnyObjectByType<LoadingScreen>() : LoadingScreen.Singleton;
        }
        if (!gameManager)
        {
            gameManager = FindAnyObjectByType<GameManager>();
        }
    }
    /// <summary>
    /// Initialises this object's <c>NetworkVariables</c>.
    /// </summary>
    private void InitialiseNetworkVariables()
    {
        if (!NetworkManager)
        {
            return;
        }
        // Network events are subscribed here after starting host or client, because the network
        // scene manager only exists then.
        SubscribeToNetworkEvents(true);
        // Probably redundant
        if (IsHostClient)
        {
            foreach (var client in NetworkManager.ConnectedClientsList)
            {
                if (client.OwnedObjects.Contains(GetComponent<NetworkObject>()))
                {
                    PlayerNetworkId = client.ClientId;
                }
            }
        }
    }
    /// <summary>
    /// Subscribes to network events.
    /// </summary>
    /// <param name="subscribe">Whether these methods should be subscribed to.</param>
    private void SubscribeToNetworkEvents(bool subscribe)
    {
        if (!NetworkManager)
        {
            return;
        }
        if (NetworkManager.SceneManager == null)
        {
            return;
        }
        if (subscribe)
        {
            // The flag stops handlers being added twice, since each join or host calls this again.
            if (networkCallbacksRegistered)
            {
                return; // Prevent double-subscribing
            }
            // Event callbacks subscribed to on awakening (OnEnable)
            NetworkManager.OnClientConnectedCallback += AnotherClientConnected;
            NetworkManager.OnClientDisconnectCallback += AnotherClientDisconnected;
            NetworkManager.SceneManager.OnLoadEventCompleted += SceneLoadEventCompleted;
            // Only the joining client listens for load starts, because LoadScene sets the loading
            // flags itself on the host.
            if (IsJoiningClient)
            {
                NetworkManager.SceneManager.OnLoad += SceneLoadEventStarted;
            }
            networkCallbacksRegistered = true;
        }
        else
        {
            if (!networkCallbacksRegistered)
            {
                return;
            }
            NetworkManager.OnClientConnectedCallback -= AnotherClientConnected;
            NetworkManager.OnClientDisconnectCallback -= AnotherClientDisconnected;
            NetworkManager.SceneManager.OnLoadEventCompleted -= SceneLoadEventCompleted;
            if (IsJoiningClient)
            {
                NetworkManager.SceneManager.OnLoad -= SceneLoadEventStarted;
            }
            networkCallbacksRegistered = false;
        }
    }
    /// <summary>
    /// Updates this object's network variables.
    /// </summary>
    /// <param name="connectedClientsNetworkId">The new clients network ID.</param>
    private void AnotherClientConnected(ulong connectedClientsNetworkId)
    {
        // The player's own connection is not counted, so ConnectedClients only counts the other
        // players.
        if (!IsOnline || connectedClientsNetworkId == PlayerNetworkId)
        {
            return;
        }
        ConnectedClients++;
        if (!IsHostClient)
        {
            return;
        }
        // Send NetworkingID of the other client to each other client
        foreach (var client in NetworkManager.ConnectedClientsList)
        {
            // Clients that do not own this object are sent their id, so the host does not send its
            // own id to itself.
            if (!client.OwnedObjects.Contains(GetComponent<NetworkObject>()))
            {
                ShareNetworkIdNonHostClientRpc(client.ClientId);
            }
        }

    }
    /// <summary>
    /// Updates and detects if a client has unexpectedly / automatically disconnected (bug).
    /// </summary>
    /// <param name="disconnectedClientsNetworkId">The network ID of the client that disconnected.</param>
    private void AnotherClientDisconnected(ulong disconnectedClientsNetworkId)
    {
        // The count is kept from going negative when disconnect events arrive more often than
        // connect events.
        if (!IsOnline || ConnectedClients <= 0)
        {
            ConnectedClients = 0;
            return;
        }
        ConnectedClients--;
        // UGS bug:
        if (LoadingScreen.Singleton.IsActive && !LoadingScreen.Singleton.FinishedLoading)
        {
            SceneLoadEventCompleted(SceneManager.GetActiveScene().name);
        }
    }
    /// <summary>
    /// Resolves a Unity bug that sometimes fails in the builds.
    /// </summary>
    private async void PreventResettingEventQueueError()
    {
        // Redundancy (bug not fixed, but may be rare anyway).
        if (IsJoiningClient && joiningClientDriver.IsCreated && joiningClientConnection.IsCreated && SceneManager.GetActiveScene().name == "Main Menu" &&
            joiningClientDriver.GetConnectionState(joiningClientConnection) == NetworkConnection.State.Connected && timeConnectedToTheLobby > safeTime)
        {
            ErrorMessage.Singleton.SetMessage("Uh oh, a serious networking error has been triggered. The game must be restarted in order to work properly, sorry for any inconvenience. The game will shutdown after you close this message.");
            DisconnectClient(PlayerNetworkId);
            // The game waits for the message to be closed before quitting, so the player can read
            // it.
            while (ErrorMessage.IsOpen)
            {
                await Task.Delay(500);
            }
            await Task.Delay(1000); // In case of Unity bug
            Application.Quit();
        }
    }
    /// <summary>
    /// Removes connections to lobbies. For if the player has left, kicked or got kicked form a lobby.
    /// </summary>
    private void Disconnect(ulong clientNetworkID)
    {
        // The isDisconnecting flag stops re-entry, since DisconnectClient can be reached again
        // from the RPC and the events raised below.
        if (!IsOnline || isDisconnecting)
        {
            return;
        }
        isDisconnecting = true;
        // Stopping all coroutines also ends the lobby heartbeat, so the service can time the lobby
        // out.
        StopAllCoroutines(); // Stop lobby queries
        disconnectEvent?.Invoke();
        if (IsHostClient)
        {
            // The host tells joining clients to leave before its own network manager is shut down,
            // while the RPC can still be sent.
            DisconnectNonHostClientRpc();
        }
        SubscribeToNetworkEvents(false);
        DisposeNetworkDriverData();
        // Shutdown network manager
        NetworkShutdown(); // Redundancy (destroy error)
        // All session state is reset to the offline defaults, so a later host or join begins from
        // zero.
        IsOnline = false;
        IsHostClient = false;
        IsJoiningClient = false;
        PlayerIndex = 0;
        PlayerNetworkId = DefaultPlayerNetworkId;
        ConnectedClients = 0;
        timeConnectedToTheLobby = 0f;
        isDisconnecting = false;
    }
    /// <summary>
    /// Tells the joining clients to leave the lobby.
    /// </summary>
    [ClientRpc]
    private void DisconnectNonHostClientRpc()
    {
        if (IsHostClient) return; // Redundancy
        DisconnectClient(PlayerNetworkId);
    }
    /// <summary>
    /// Gives the joining client its network ID.
    /// </summary>
    /// <param name="clientNetworkId">The joining client's network ID.</param>
    [ClientRpc]
    private void ShareNetworkIdNonHostClientRpc(ulong clientNetworkId)
    {
        // Skipped on the host and for the default id, so only a joining client takes on a real id.
        if (!IsOnline || IsHostClient || clientNetworkId == DefaultPlayerNetworkId) return; // Redundancy
        PlayerNetworkId = clientNetworkId;
        gameLobby.JoiningClientNetworkIDSet();
        gameLobby.UpdatePlayerLobbyData(PlayerId);
    }
    /// <summary>
    /// Closes the NetworkManager and erases all game associated network data.
    /// </summary>
    private void NetworkShutdown()
    {
        if (NetworkManager)
        {
            NetworkManager.Shutdown();
        }
    }
    /// <summary>
    /// Disposes of the lobby related network data.
    /// </summary>
    private void DisposeNetworkDriverData()
    {
        // A connection is only disconnected through a driver that still exists and is bound.
        if (hostClientDriver.IsCreated && hostClientDriver.Bound) // Handle undefined session variable
        {
            if (hostClientConnection.IsCreated) hostClientDriver.Disconnect(hostClientConnection);
        }
        if (hostClientConnection.IsCreated && hostClientDriver.IsCreated)
        {
            hostClientConnection.Disconnect(hostClientDriver); // Casing redundancy likely not required
        }
        hostClientConnection = default;
        // The driver must be disposed before a new one is created for another host or join.
        if (hostClientDriver.IsCreated) // Allow re-creation of host lobby
        {
            hostClientDriver.Dispose(); // Host is disconnecting
        }
        hostClientDriver = default;
        if (joiningClientDriver.IsCreated && joiningClientDriver.Bound) // Handle undefined session variable
        {
            if (joiningClientConnection.IsCreated) joiningClientDriver.Disconnect(joiningClientConnection);
        }
        if (joiningClientConnection.IsCreated && joiningClientDriver.IsCreated)
        {
            joiningClientConnection.Disconnect(joiningClientDriver); // Casing redundancy likely not required
        }
        joiningClientConnection = default;
        if (joiningClientDriver.IsCreated) // Allow re-creation of client lobby
        {
            joiningClientDriver.Dispose(); // Client is disconnecting
        }
        joiningClientDriver = default;
    }
    /// <summary>
    /// Determines how network information that's not necessarily needed every frame is sent between host and
    /// joining clients.
    /// </summary>
    private void UpdateClient()
    {
        if (IsHostClient)
        {
            UpdateHostClient();
        }
        else if (IsJoiningClient)
        {
            UpdateJoiningClient();
        }
    }
    /// <summary>
    /// Determines how network information updates from the host.
    /// </summary>
    private void UpdateHostClient()
    {
        if (!hostClientDriver.IsCreated || !hostClientDriver.Bound)
        {
            return;
        }
        hostClientDriver.ScheduleUpdate().Complete();
    }
    /// <summary>
    /// Determines how network information updates from the joining client.
    /// </summary>
    private void UpdateJoiningClient()
    {
        if (!joiningClientDriver.IsCreated || !joiningClientDriver.Bound)
        {
            return;
        }
        joiningClientDriver.ScheduleUpdate().Complete();
    }
    /// <summary>
    /// Sends a signal to the lobby saying that player is still connected and prevents lobby from timing out during
    /// menus.
    /// </summary>
    /// <returns>The coroutine in which this coroutine is waiting for complete.</returns>
    private static IEnumerator HeartbeatLobbyCoroutine(string lobbyId, float waitTimeSeconds)
    {
        var delay = new WaitForSecondsRealtime(waitTimeSeconds);
        while (true)
        {
            // The heartbeat call is not awaited, so the coroutine keeps its fixed interval
            // whatever the service takes to answer.
            LobbyService.Instance.SendHeartbeatPingAsync(lobbyId);
            yield return delay;
        }
    }
    /// <summary>
    /// Centralises scene loading to ensure that scenes are loaded in the right order and operations occur as expected.
    /// </summary>
    /// <param name="sceneName">The name of the scene to load.</param>
    /// <param name="loadMode">Whether this scene will play as over top of all currently loaded scenes (single), or load
    /// in the background (additive) for operations like hosting lobbies.</param>
    /// <param name="unloadWhenReplaced">Whether this scene will unload once another scene overwrites it.</param>
    /// <returns>Done.</returns>
    private async Task LoadScene(string sceneName, LoadSceneMode loadMode, bool unloadWhenReplaced)
    {
        // Listeners are told a match is starting before any loading begins, for local and online
        // matches alike.
        if (sceneName == gameplayScene)
        {
            matchStartingEvent?.Invoke();
        }
        if (!IsOnline)
        {
            IsLoading = true;
            if (loadMode == LoadSceneMode.Additive) // Additive scene loading: Load multiple scenes over one another. The distant, older ones will still remain loaded, but out of the camera's sight possibly (as if like the scene doesn't exist anymore)
            {
                IsLoadingInBackground = true;
                // In local play every additive load queues the old active scene for removal once
                // the new scene is loaded, whatever unloadWhenReplaced says.
                scenesToUnload.Add(new KeyValuePair<Scene, string>(SceneManager.GetActiveScene(), sceneName)); // If host came from new scene, they want to still unload the previous game scene
            }
            await WaitForLoadingScreenToOpen();
            await SceneManager.LoadSceneAsync(sceneName, loadMode);
            IsLoading = false;
            IsLoadingInBackground = false;
        }
        else // Online multiplayer scene loading
        {
            // Only the host drives online scene changes; joining clients follow the network scene
            // manager.
            if (IsJoiningClient || NetworkManager == null || NetworkManager.SceneManager == null)
            {
                IsLoading = false;
                IsLoadingInBackground = false;
                return;
            }
            IsLoading = true;
            if (loadMode == LoadSceneMode.Additive) // Additive scene loading: Load multiple scenes over one another. The distant, older ones will still remain loaded, but out of the camera's sight possibly (as if like the scene doesn't exist anymore)
            {
                IsLoadingInBackground = true;
                if (unloadWhenReplaced) // If host came from new scene, they want to still unload the previous game scene
                {
                    scenesToUnload.Add(new KeyValuePair<Scene, string>(SceneManager.GetActiveScene(), sceneName));
                }
            }
            if (loadMode == LoadSceneMode.Single)
            {
                IsLoadingInBackground = false;
                await WaitForLoadingScreenToOpen();
            }
            // The network manager is checked again because it may have shut down while the loading
            // screen opened.
            if (NetworkManager == null || NetworkManager.SceneManager == null)
            {
                IsLoading = false;
                IsLoadingInBackground = false;
                return;
            }
            SceneEventProgressStatus sspStatus = NetworkManager.SceneManager.LoadScene(sceneName, loadMode);
            // On failure the flags are cleared here, since no completion event will arrive to
            // clear them.
            if (sspStatus != SceneEventProgressStatus.Started) // Failed to load scene...
            {
                IsLoading = false;
                IsLoadingInBackground = false;
            }
            // SceneLoadEventCompleted will mark IsLoading as false
        }
    }
    /// <summary>
    /// Unloads the given scene from this game instance.
    /// </summary>
    /// <param name="sceneToUnload">The reference scene (additively) to unload.</param>
    /// <param name="showLoadingScreen">Whether to open the loading screen when unloading the scene.</param>
    private async void UnloadScene(Scene sceneToUnload, bool showLoadingScreen)
    {
        // Unity cannot unload the last loaded scene, so nothing happens when only one scene is
        // open.
        if (SceneManager.loadedSceneCount > 1) // The game won't like unloading the only scene
        {
            IsUnloadingAScene = true;
            if (!IsOnline) // Unload scene as local player
            {
                if (showLoadingScreen)
                {
                    await WaitForLoadingScreenToOpen();
                }
                await SceneManager.UnloadSceneAsync(sceneToUnload);
                IsUnloadingAScene = false;
            }
            else if (IsJoiningClient || NetworkManager == null)
            {
                IsUnloadingAScene = false;
            }
            else // Unload scene as host
            {
                if (showLoadingScreen)
                {
                    await WaitForLoadingScreenToOpen();
                }
                // The host unloads through the network scene manager so that clients unload the
                // same scene.
                NetworkManager.SceneManager.UnloadScene(sceneToUnload);
                IsUnloadingAScene = false;
            }
        }
    }
    /// <summary>
    /// Checks when the scene load has started and for information regarding that load.
    /// </summary>
    /// <param name="clientId">ID of the client that triggered the event.</param>
    /// <param name="sceneName">The relative name of the scene.</param>
    /// <param name="loadSceneMode">The scene is known as a mode (e.g. Single means this scene is only scene open.
    /// Additive means scenes can overlayed/stacked on top of one another.</param>
    /// <param name="asyncOperation">Contains "Load progress of the unity:async scene loading operation".</param>
    private void SceneLoadEventStarted(ulong clientId, string sceneName, LoadSceneMode loadSceneMode, AsyncOperation asyncOperation)
    {
        if (IsHostClient)
        {
            return;
        }
        IsLoading = true;
        if (loadSceneMode == LoadSceneMode.Additive) // Loading scene in the background
        {
            IsLoadingInBackground = true;
        }
    }
    /// <summary>
    /// Checks when the scene load has completed and for information regarding that load.
    /// Currently used for both online and local games.
    /// </summary>
    /// <param name="loadedSceneName">The relative name of the scene.</param>
    private void SceneLoadEventCompleted(string loadedSceneName)
    {
        IsLoading = false;
        IsLoadingInBackground = false;
        // An additively loaded main menu is made active first so that Awake and Start below find
        // its objects.
        if (loadedSceneName == "Main Menu" && SceneManager.loadedSceneCount > 1 && SceneManager.GetActiveScene().name != "Main Menu") // Prevents additively laoded main man from being active scene
        {
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("Main Menu"));
        }
        // Awake and Start run again so this object picks up the new scene's menus, lobby and
        // loading screen.
        Awake();
        Start();
        // After setup the gameplay scene is made active again, so the main menu does not stay
        // active in the background.
        if (SceneManager.loadedSceneCount > 1 && SceneManager.GetActiveScene().name == "Main Menu") // Prevents additively laoded main man from being active scene
        {
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("Kinectris"));
        }
        if (scenesToUnload.Count == 0)
        {
            return;
        }
        if (!IsJoiningClient)
        {
            foreach (KeyValuePair<Scene, string> pendingUnload in scenesToUnload)
            {
                // An old scene is only unloaded once the scene meant to replace it has finished
                // loading.
                if (pendingUnload.Value == loadedSceneName) // Wait till old scene fully loaded before unloading it
                {
                    UnloadScene(pendingUnload.Key, false);
                }
            }
            scenesToUnload.RemoveAll(pendingUnload => pendingUnload.Value == loadedSceneName);
        }
    }
    /// <summary>
    /// Checks when the scene load has completed and for information regarding that load.
    /// Currently useless for local games.
    /// </summary>
    /// <param name="scene">The loaded scene.</param>
    /// <param name="loadSceneMode">The load state (additive or single).</param>
    private void SceneLoadEventCompleted(Scene scene, LoadSceneMode loadSceneMode)
    {
        // Online loads are handled by the network load-completed event, so Unity's own event is
        // ignored then to avoid running twice.
        if (IsOnline)
        {
            return;
        }
        SceneLoadEventCompleted(scene.name);
    }
    /// <summary>
    /// Checks when the scene loading event has completed for multiplayer scenes including which clients have completed.
    /// </summary>
    /// <param name="loadedScenesName">The relative name of the scene.</param>
    /// <param name="loadSceneMode">The scene load state (additive or single).</param>
    /// <param name="clientsCompleted">The list of clients who completed loading.</param>
    /// <param name="clientsTimedOut">The list of clients who failed to complete loading.</param>
    private void SceneLoadEventCompleted(string loadedScenesName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut)
    {
        SceneLoadEventCompleted(loadedScenesName);
    }
    /// <summary>
    /// Waits until loading screen is visible to the player so that they may assume that process has begun and won't get
    /// too agitate.
    /// </summary>
    /// <returns>Done.</returns>
    private async Task WaitForLoadingScreenToOpen()
    {
        // A short delay gives the game view time to draw before the loading screen's opening
        // animation is awaited.
        await Task.Delay(40); // "Unfortunately, there isn't a way to await when the game view has displayed."
        await loadingScreen.PlayingOpeningAnimation(); // This method uses the callback within instead
    }
}
