/*
 * Tracks one online lobby for this player from hosting or joining through to disconnect. It
 * publishes the player's data to the Lobby service and keeps a map from network IDs to positions
 * in the lobby's player list. Ready toggles are relayed to every client through RPCs after a short
 * delay, and the match starts once the host sees every toggle on. A single instance survives scene
 * loads and re-runs Awake after each load to rebind scene objects. ConnectedLobby,
 * ConnectedPlayers and the ready flags are shared by every path, and Disconnect resets them all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameLobby : NetworkBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; later instances are destroyed unless a soft restart
    /// is in progress.
    /// </summary>
    public static GameLobby Singleton { get; private set; }

    public bool HostingInProgress { get; private set; } = false;
    /// <summary>
    /// Ready-up delay in seconds: ReadyUp sets the timer to this value, and Update counts it down
    /// before any RPC is sent.
    /// </summary>
    private const float maximumTimeBeforeReadyUpRPCSends = 1.0f;
    private float timeBeforeReadyUpRPCSends = 0;
    /// <summary>
    /// True means no ready-up RPC is queued, and false means the timer is still counting down.
    /// </summary>
    private bool readyUpRPCSent = true;
    /// <summary>
    /// Last ready state actually sent. If the player toggles twice within one second, IsReady ends
    /// equal to this value and no RPC goes out.
    /// </summary>
    private bool readyStateAtLastReadyUpRPC = false;

    public bool JoiningInProgress { get; private set; } = false;
    public Lobby ConnectedLobby { get; private set; } = null;
    /// <summary>
    /// Entries are added by HostGame, JoiningClientNetworkIDSet and AnotherClientConnected, and
    /// removed when that client disconnects.
    /// </summary>
    public Dictionary<ulong, int> ConnectedPlayers = new Dictionary<ulong, int>();
    //key - PlayerNetworkID
    //value - IndexInLobby
    public string PlayerNameKey { get; private set; } = "Player Name";
    /// <summary>
    /// These strings are used as data keys in the lobby and player data, so every client must use
    /// the same values.
    /// </summary>
    public string PlayersNetworkIdKey { get; private set; } = "Player Network ID";
    public string MarkedForDeletionKey { get; private set; } = "Marked for Deletion";
    public bool IsReady { get; private set; } = false;
    /// <summary>
    /// Set when the other side leaves while the match is loading, and cleared when the main menu
    /// scene loads again.
    /// </summary>
    public bool OnlineMatchCancelledDuringLoad { get; private set; } = false;
    public UnityEvent AllPlayersReady { get; private set; } = new UnityEvent();

    private const float maximumLobbyPollTime = 1.0f;
    /// <summary>
    /// Time.time of the last poll start or refresh; PollConnectedLobby waits until three seconds
    /// after it.
    /// </summary>
    private float timeSinceLastPoll = 0.0f;
    private Coroutine pollLobbyCoroutine = null;

    /// <summary>
    /// Set once the host starts the match, so repeated ready checks cannot start it twice; cleared
    /// when a scene load completes.
    /// </summary>
    private bool loadingScene = false;
    /// <summary>
    /// Guards the async Disconnect against re-entry and stays set through its one-second delay.
    /// </summary>
    private bool isDisconnecting = false;

    private UnityEvent playerReadyEvent = new UnityEvent();
    private UnityEvent<ulong> clientDisconnectedEvent = new UnityEvent<ulong>();
    private UnityEvent<ulong> anotherClientDisconnectedEvent = new UnityEvent<ulong>();

    private bool persistentEventCallbacksRegistered = false;
    /// <summary>
    /// Reset on every scene load so the newly found lobby menu gets its leave subscription.
    /// </summary>
    private bool nonPersistentEventCallbacksRegistered = false;
    private bool networkCallbacksRegistered = false;

    private MatchmakingSystem matchmakingSystem = null;
    private LobbyMenu lobbyMenu = null;
    private ErrorMessage errorMessage = null;
    private GameManager gameManager = null;

    /// <summary>
    /// This also runs on a duplicate destroyed in Awake, whose ConnectedLobby is null, so only the
    /// local reset part of Disconnect does anything.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();

        Disconnect();
    }

    /// <summary>
    /// While a host call is pending, a second call skips matchmaking and continues with the current
    /// ConnectedLobby. On success it subscribes to network events, publishes the player data and
    /// records the host's own index.
    /// </summary>
    public async Task<Lobby> HostGame(string lobbyName, string lobbyPassword)
    {
        if(!HostingInProgress)
        {
            HostingInProgress = true;
            ConnectedLobby = await matchmakingSystem.HostGame(lobbyName, lobbyPassword);
            HostingInProgress = false;
        }

        if (ConnectedLobby != null)
        {
            SubscribeToNetworkEvents(true);
            await UpdatePlayerLobbyData(matchmakingSystem.PlayerId);
            if (!ConnectedPlayers.ContainsKey(matchmakingSystem.PlayerNetworkId))
            {
                // Takes the last entry of the player list as this player's index, so a lobby with
                // one player gives index 0.
                int playerIndex = ConnectedLobby.Players.Count - 1;
                ConnectedPlayers.Add(matchmakingSystem.PlayerNetworkId, playerIndex);
            }

            lobbyMenu.RefreshLobbyDetails();
        }

        return ConnectedLobby;
    }

    /// <summary>
    /// Returns null at once while a join is pending. Unlike HostGame, it does not add this player
    /// to ConnectedPlayers; JoiningClientNetworkIDSet does that.
    /// </summary>
    public async Task<Lobby> JoinGame(string lobbyId, string lobbyName, string lobbyPassword)
    {
        if(JoiningInProgress) return null;

        JoiningInProgress = true;
        ConnectedLobby = await matchmakingSystem.JoinGame(lobbyId, lobbyName, lobbyPassword);
        JoiningInProgress = false;

        if(ConnectedLobby != null)
        {
            SubscribeToNetworkEvents(true);
            await UpdatePlayerLobbyData(matchmakingSystem.PlayerId);
            lobbyMenu.RefreshLobbyDetails();
        }

        return ConnectedLobby;
    }

    /// <summary>
    /// Stores playerId under PlayerNameKey and this client's network ID as a string, both visible
    /// to lobby members. It returns false when there is no lobby or the ID is blank.
    /// </summary>
    public async Task<bool> UpdatePlayerLobbyData(string playerId)
    {
        if(ConnectedLobby == null || string.IsNullOrEmpty(playerId.Trim(' ')))
        {
            return false;
        }

        UpdatePlayerOptions updatedPlayerOtions = new UpdatePlayerOptions()
        {
            Data = new Dictionary<string, PlayerDataObject>
            {
                { PlayerNameKey, new PlayerDataObject(
                        visibility: PlayerDataObject.VisibilityOptions.Member,
                        value: playerId) },
                { PlayersNetworkIdKey, new PlayerDataObject(
                        visibility: PlayerDataObject.VisibilityOptions.Member,
                        value: matchmakingSystem.PlayerNetworkId.ToString()) }
            }
        };

        Lobby updatedLobby = await LobbyService.Instance.UpdatePlayerAsync(
            lobbyId: ConnectedLobby.Id,
            playerId: playerId,
            options: updatedPlayerOtions);

        // Disconnect may have cleared the lobby during the await, so the returned lobby is kept
        // only if one is still connected.
        if(ConnectedLobby == null) return false;

        ConnectedLobby = updatedLobby;
        return true;
    }

    public void SubscribeToPlayerReadyEvent(UnityAction callback)
    {
        playerReadyEvent.AddListener(callback);
    }

    public void UnsubscribeFromPlayerReadyEvent(UnityAction callback)
    {
        playerReadyEvent.RemoveListener(callback);
    }

    public void SubscribeToClientDisconnected(UnityAction<ulong> callback)
    {
        clientDisconnectedEvent.AddListener(callback);
    }

    public void SubscribeToAnotherClientDisconnected(UnityAction<ulong> callback)
    {
        anotherClientDisconnectedEvent.AddListener(callback);
    }

    /// <summary>
    /// Rebuilds the ID-to-index map from the players' lobby data, skipping players without an ID
    /// entry and IDs equal to the default. For example, players carrying "0" and "1" map to {0:0,
    /// 1:1}. Afterwards, this client's own ID is added with the last index if it is still missing.
    /// </summary>
    public void JoiningClientNetworkIDSet()
    {
        for(int i = 0; i < ConnectedLobby.Players.Count; i++)
        {
            if(ConnectedLobby.Players[i].Data == null || !ConnectedLobby.Players[i].Data.ContainsKey(PlayersNetworkIdKey))
            {
                continue;
            }

            ulong playerNetworkID = (ulong)ConvertStringToInt(ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value);
            if(playerNetworkID != MatchmakingSystem.DefaultPlayerNetworkId)
            {
                if(!ConnectedPlayers.ContainsKey(playerNetworkID))
                {
                    ConnectedPlayers.Add(playerNetworkID, i);
                }
            }
        }

        if (!ConnectedPlayers.ContainsKey(matchmakingSystem.PlayerNetworkId))
        {
            int playerIndex = ConnectedLobby.Players.Count - 1;
            ConnectedPlayers.Add(matchmakingSystem.PlayerNetworkId, playerIndex);
        }
    }

    /// <summary>
    /// Toggles readiness locally and updates the menu at once, but only arms the delay timer; the
    /// RPC is sent later from Update.
    /// </summary>
    public void ReadyUp()
    {
        if (matchmakingSystem == null || ConnectedLobby == null) return;

        IsReady = !IsReady;
        lobbyMenu.ReadyStateChanged(matchmakingSystem.PlayerIndex, IsReady);
        playerReadyEvent?.Invoke();

        timeBeforeReadyUpRPCSends = maximumTimeBeforeReadyUpRPCSends;
        readyUpRPCSent = false;
    }

    /// <summary>
    /// Also called again from SceneLoadEventCompleted on the surviving instance. There Singleton
    /// equals this, FindComponents fills only missing references, and the flags stop duplicate
    /// subscriptions.
    /// </summary>
    private void Awake()
    {
        if (Singleton && Singleton != this)
        {
            // During a soft restart a second instance is left alive instead of being destroyed.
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

            if (!persistentEventCallbacksRegistered)
            {
                SceneManager.sceneLoaded += SceneLoadEventCompleted;
                matchmakingSystem?.SubscribeToDisconnect(Disconnect);
                persistentEventCallbacksRegistered = true;
            }

            if(!nonPersistentEventCallbacksRegistered && lobbyMenu != null)
            {
                lobbyMenu.SubscribeToOnLeave(Disconnect);
                nonPersistentEventCallbacksRegistered = true;
            }

            // Keeps the lobby state and network subscriptions alive across the move into the match
            // scene.
            DontDestroyOnLoad(gameObject);
        }
    }

    private void Start()
    {
        
    }

    private void Update()
    {
        CheckIfReadyUpRPCQueued();
    }
    /// <summary>
    /// Prefers the existing singletons and falls back to a scene search. The lobby menu search
    /// includes inactive objects so a hidden menu is still found.
    /// </summary>
    private void FindComponents()
    {
        if (matchmakingSystem == null)
        {
            matchmakingSystem = MatchmakingSystem.Singleton == null ?
                FindAnyObjectByType<MatchmakingSystem>() :
                MatchmakingSystem.Singleton;
        }

        if (lobbyMenu == null)
        {
            lobbyMenu = FindAnyObjectByType<LobbyMenu>(FindObjectsInactive.Include);
        }

        if (errorMessage == null)
        { 
            errorMessage = ErrorMessage.Singleton == null ? FindAnyObjectByType<ErrorMessage>() : ErrorMessage.Singleton;
        }

        if(gameManager == null)
        {
            gameManager = FindFirstObjectByType<GameManager>();
        }
    }
    /// <summary>
    /// Returns without touching the flag when NetworkManager or its SceneManager is missing, so a
    /// later call can try again. The flag stops handlers from being added or removed twice.
    /// </summary>
    private void SubscribeToNetworkEvents(bool subscribe)
    {
        if(NetworkManager == null)
        {
            return;
        }

        if(NetworkManager.SceneManager == null)
        {
            return;
        }
        if(subscribe)
        {
            if(networkCallbacksRegistered)
            {
                return;
            }

            NetworkManager.OnClientConnectedCallback += AnotherClientConnected;
            NetworkManager.OnClientDisconnectCallback += AnotherClientDisconnected;
            NetworkManager.SceneManager.OnLoadEventCompleted += SceneLoadEventCompleted;
            networkCallbacksRegistered = true;
        }
        else
        {
            if(!networkCallbacksRegistered)
            {
                return;
            }

            NetworkManager.OnClientConnectedCallback -= AnotherClientConnected;
            NetworkManager.OnClientDisconnectCallback -= AnotherClientDisconnected;
            NetworkManager.SceneManager.OnLoadEventCompleted -= SceneLoadEventCompleted;
            networkCallbacksRegistered = false;
        }
    }

    /// <summary>
    /// A non-null lobby counts as active when there is no NetworkManager, or when there is one and
    /// it is a client.
    /// </summary>
    private bool IsLobbyActive()
    {
        if(ConnectedLobby == null)
        {
            return false;
        }
        else if(NetworkManager && !NetworkManager.IsClient)
        {
            return false;
        }

        else return true;
    }

    /// <summary>
    /// Runs a single delayed refresh. It checks every real-time second and refreshes once game time
    /// is three seconds past the start; a start at 10.0 refreshes at about 13.0.
    /// </summary>
    private IEnumerator PollConnectedLobby()
    {
        if (!IsLobbyActive())
        {
            if (pollLobbyCoroutine != null)
            {
                StopCoroutine(pollLobbyCoroutine);
                pollLobbyCoroutine = null;
            }
            yield return null;
        }

        timeSinceLastPoll = Time.time;

        while (Time.time - 3.0f < timeSinceLastPoll)
        {
            yield return new WaitForSecondsRealtime(1.0f);
        }

        RefreshLobbyData();
        // Clears the handle so AnotherClientConnected can start a new poll.
        if (pollLobbyCoroutine != null)
        {
            StopCoroutine(pollLobbyCoroutine);
            pollLobbyCoroutine = null;
        }
        yield return null;
    }

    /// <summary>
    /// Fetches the latest lobby snapshot. Only the host acts on CheckEveryoneIsReady, which may
    /// start the match from this refresh.
    /// </summary>
    private async void RefreshLobbyData()
    {
        timeSinceLastPoll = Time.time;
        if (ConnectedLobby == null) return;
        Lobby refreshedLobby = await LobbyService.Instance.GetLobbyAsync(ConnectedLobby.Id);

        if(ConnectedLobby == null)
        {
            return; //When the lobby suddenly becomes null, don't continue polling for players
        }

        ConnectedLobby = refreshedLobby;
        CheckEveryoneIsReady();

        if(lobbyMenu != null)
        {
            lobbyMenu.RefreshLobbyDetails();
        }
    }

    /// <summary>
    /// The host marks the lobby for deletion, removes and disconnects each other player, and then
    /// deletes the lobby. A joining client only removes itself. The Lobby service calls are not
    /// awaited, so teardown continues at once.
    /// </summary>
    private async void Disconnect()
    {
        if (isDisconnecting) return;
        isDisconnecting = true;

        if(ConnectedLobby != null)
        {
            if(ConnectedLobby.HostId == matchmakingSystem.PlayerId)
            {
                UpdateLobbyOptions updatedOptions = new UpdateLobbyOptions()
                {
                    Data = new Dictionary<string, DataObject>
                    {
                        { MarkedForDeletionKey, new DataObject(DataObject.VisibilityOptions.Public, true.ToString()) }
                    }
                };
                // The deletion mark is public lobby data, so other players reading the lobby can
                // see it.
                LobbyService.Instance.UpdateLobbyAsync(ConnectedLobby.Id, updatedOptions);

                for (int i = 0; i >= 0 && i < ConnectedLobby.Players.Count; i++)
                {
                    if (!NetworkManager)
                    {
                        break;
                    }

                    // Skips players without a network ID and the host's own entry, whose ID equals
                    // the server client ID.
                    if (ConnectedLobby.Players[i].Data != null &&
                        ConnectedLobby.Players[i].Data.ContainsKey(PlayersNetworkIdKey) &&
                        !string.IsNullOrEmpty(ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value) &&
                        ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value != NetworkManager.ServerClientId.ToString())
                    {
                        int clientIdToDisconnect = 0;

                        // Parses the ID digit by digit, so "12" gives 1 and then 1 * 10 + 2 = 12.
                        // Any non-digit gives -1, and that player is skipped.
                        for (int j = 0; j < ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value.Length; j++)
                        {
                            char networkIDCharacter = ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value[j];
                            if (!char.IsDigit(networkIDCharacter))
                            {
                                clientIdToDisconnect = -1;
                                break;
                            }

                            if (j == 0)
                            {
                                clientIdToDisconnect += ConvertCharToInt(ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value[j]);
                            }
                            else
                            {
                                clientIdToDisconnect = (clientIdToDisconnect * 10) + ConvertCharToInt(ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value[j]);
                            }
                        }

                        int currentPlayerCount = ConnectedLobby.Players.Count;

                        if (clientIdToDisconnect != -1)
                        {
                            LobbyService.Instance.RemovePlayerAsync(ConnectedLobby.Id, ConnectedLobby.Players[i].Id);
                            // Tells the matching client to run its own Disconnect, then asks the
                            // server to drop its connection.
                            DisconnectFromLobbyClientRpc((ulong)clientIdToDisconnect);
                            DisconnectByNetworkManagerServerRpc((ulong)clientIdToDisconnect);

                            // Steps back one index if the local player list shrank during this
                            // pass, so the next player is not skipped.
                            if (ConnectedLobby.Players.Count < currentPlayerCount)
                            {
                                i--;
                            }
                        }
                    }
                }
                LobbyService.Instance.DeleteLobbyAsync(ConnectedLobby.Id);
            }
            else if(MatchmakingSystem.IsJoiningClient)
            {
                LobbyService.Instance.RemovePlayerAsync(ConnectedLobby.Id, matchmakingSystem.PlayerId);
            }

            ConnectedLobby = null;
            ConnectedPlayers.Clear();
        }

        // A joining client also asks the server to drop it. Any exception from the RPC is
        // swallowed so that the local reset still happens.
        if (MatchmakingSystem.IsJoiningClient && NetworkManager)
        {
            try
            {
                DisconnectByNetworkManagerServerRpc(matchmakingSystem.PlayerNetworkId);
            }
            catch
            {
            }
        }

        // Stopping all coroutines also ends any pending lobby poll.
        StopAllCoroutines();
        pollLobbyCoroutine = null;
        ResetReadyStateVariables();
        timeSinceLastPoll = 0;
        HostingInProgress = false;
        JoiningInProgress = false;
        // A duplicate destroyed in Awake never found the matchmaking system.
        clientDisconnectedEvent?.Invoke(matchmakingSystem ? matchmakingSystem.PlayerNetworkId : MatchmakingSystem.DefaultPlayerNetworkId);
        // Network handlers stay registered for one more second, so disconnect callbacks in that
        // window still reach AnotherClientDisconnected. Disconnect calls made from there return at
        // the guard.
        await Task.Delay(1000);
        SubscribeToNetworkEvents(false);
        isDisconnecting = false;
    }

    /// <summary>
    /// Runs on the server. Requests to drop the server itself are ignored. Others are honored only
    /// from the server or from the client asking to drop itself, so client 3 asking to drop client
    /// 5 does nothing.
    /// </summary>
    [ServerRpc(RequireOwnership = false)] //Server
    private void DisconnectByNetworkManagerServerRpc(ulong clientIdToDisconnect, ServerRpcParams serverRpcParams = default)
    {
        if(!NetworkManager.IsServer || clientIdToDisconnect == NetworkManager.ServerClientId)
        {
            return;
        }

        ulong senderClientId = serverRpcParams.Receive.SenderClientId;
        if(senderClientId != NetworkManager.ServerClientId && senderClientId != clientIdToDisconnect)
        {
            return;
        }

        NetworkManager.DisconnectClient(clientIdToDisconnect);
    }

    /// <summary>
    /// Sent to every client, and only the client whose own network ID matches disconnects.
    /// </summary>
    [ClientRpc] //Server
    private void DisconnectFromLobbyClientRpc(ulong playerNetworkId)
    {
        if(!MatchmakingSystem.IsOnline || playerNetworkId != matchmakingSystem.PlayerNetworkId)
        {
            return;
        }

        Disconnect();
    }

    /// <summary>
    /// Ignores this client's own connection and any event before this client has a real network ID.
    /// The `this == null` check catches a destroyed Unity object.
    /// </summary>
    private void AnotherClientConnected(ulong connectedClientsNetworkId)
    {
        if (connectedClientsNetworkId == matchmakingSystem.PlayerNetworkId ||
            matchmakingSystem.PlayerNetworkId == MatchmakingSystem.DefaultPlayerNetworkId ||
            this == null)
        {
            return;
        }

        if (!ConnectedPlayers.ContainsKey(connectedClientsNetworkId))
        {
            // The new client takes the next index after the current lobby list.
            int playerIndex = ConnectedLobby.Players.Count;
            ConnectedPlayers.Add(connectedClientsNetworkId, playerIndex);
        }

        if (pollLobbyCoroutine != null)
        {
            StopCoroutine(pollLobbyCoroutine);
            pollLobbyCoroutine = null;
        }
        // Restarts the delayed poll so the lobby snapshot is refreshed about three seconds after
        // the connection.
        pollLobbyCoroutine = StartCoroutine(PollConnectedLobby());

        // Sends this side's ready state so the newcomer's menu shows it.
        ReadyUpClientRpc(matchmakingSystem.PlayerIndex, IsReady);
    }

    /// <summary>
    /// The event fires before the lobby check, so listeners hear every disconnect. The method then
    /// finds the lobby player with the matching ID, removes them and reacts according to the
    /// scenario.
    /// </summary>
    private void AnotherClientDisconnected(ulong disconnectedClientsNetworkId)
    {
        anotherClientDisconnectedEvent?.Invoke(disconnectedClientsNetworkId);

        if (ConnectedLobby == null)
        {
            return;
        }

        if(ConnectedPlayers.ContainsKey(disconnectedClientsNetworkId))
        {
            ConnectedPlayers.Remove(disconnectedClientsNetworkId);
        }

        foreach (var player in ConnectedLobby.Players)
        {
            if (player.Data == null || !player.Data.ContainsKey(PlayersNetworkIdKey) || 
                string.IsNullOrEmpty(player.Data[PlayersNetworkIdKey].Value))
            {
                continue;
            }

            if (player.Data[PlayersNetworkIdKey].Value == disconnectedClientsNetworkId.ToString())
            {
                ConnectedLobby.Players.Remove(player);
                DisconnectScenarios disconnectScenario = DisconnectScenarios.HostDisconnectedInMainMenu;
                if (player.Id == ConnectedLobby.HostId)
                {
                    disconnectScenario = DisconnectScenarios.HostDisconnectedInMainMenu;
                }
                else
                {
                    disconnectScenario = DisconnectScenarios.JoiningClientDisconnectedInMainMenu;
                }

                // The scenario starts at 0 for the host or 3 for a joining client, plus 1 while
                // loading or 2 once in the match. A joining client lost during loading gives 3 + 1
                // = 4, which is JoiningClientDisconnectedWhileLoading.
                if (LoadingScreen.Singleton.IsActive && !LoadingScreen.Singleton.FinishedLoading)
                {
                    disconnectScenario += 1;
                }
                else if (FindFirstObjectByType<GameManager>() != null && LoadingScreen.Singleton.FinishedLoading)
                {
                    disconnectScenario += 2;
                }

                // Losing a player during the match, or a joining client leaving the main menu,
                // takes no action here; the default case covers any other value.
                switch (disconnectScenario)
                {
                    case DisconnectScenarios.HostDisconnectedInMainMenu:
                        errorMessage.SetMessage("The host has disconnected, leaving the lobby...");
                        Disconnect();
                        break;
                    case DisconnectScenarios.HostDisconnectedWhileLoading:
                        errorMessage.SetMessage("The host has disconnected while loading the match.");
                        Disconnect();
                        OnlineMatchCancelledDuringLoad = true;
                        break;
                    case DisconnectScenarios.HostDisconnectedFromMatch:
                        break;
                    case DisconnectScenarios.JoiningClientDisconnectedInMainMenu:
                        break;
                    case DisconnectScenarios.JoiningClientDisconnectedWhileLoading:
                        errorMessage.SetMessage("The other player has disconnected while loading the match.");
                        Disconnect();
                        OnlineMatchCancelledDuringLoad = true;
                        break;
                    case DisconnectScenarios.JoiningClientDisconnectedFromMatch:
                        break;
                    default:
                        Disconnect();
                        break;
                }
                
                // Leaves the foreach right after the removal, before it would move past the
                // changed list.
                break;
            }
        }
    }

    /// <summary>
    /// Runs every frame. It sends only after the timer runs out and only if the state differs from
    /// the last one sent.
    /// </summary>
    private void CheckIfReadyUpRPCQueued()
    {
        if(readyUpRPCSent)
        {
            return;
        }

        timeBeforeReadyUpRPCSends -= Time.deltaTime;

        if(timeBeforeReadyUpRPCSends > 0)
        {
            return;
        }

        if(IsReady == readyStateAtLastReadyUpRPC)
        {
            readyUpRPCSent = true;
            return;
        }

        readyStateAtLastReadyUpRPC = IsReady;

        // The host broadcasts directly, while a joining client goes through the server, which
        // relays the state to everyone.
        if(MatchmakingSystem.IsHostClient)
        {
            ReadyUpClientRpc(matchmakingSystem.PlayerIndex, IsReady);
        }
        else if(MatchmakingSystem.IsJoiningClient)
        {
            ReadyUpServerRpc(matchmakingSystem.PlayerIndex, IsReady);
        }

        readyUpRPCSent = true;
    }

    /// <summary>
    /// Clears readiness without sending anything. It is used on disconnect and after a networked
    /// scene load, so players start unready.
    /// </summary>
    private void ResetReadyStateVariables()
    {
        IsReady = false;
        readyStateAtLastReadyUpRPC = false;
        readyUpRPCSent = true;
    }

    /// <summary>
    /// Any client may call this, and the server relays the state as a ClientRpc.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void ReadyUpServerRpc(int playerIndex, bool readyState)
    {
        ReadyUpClientRpc(playerIndex, readyState);
    }

    [ClientRpc]
    private void ReadyUpClientRpc(int playerIndex, bool readyState)
    {
        if (lobbyMenu == null)
        {
            return;
        }

        lobbyMenu.ReadyStateChanged(playerIndex, readyState);

        if (MatchmakingSystem.IsHostClient)
        {
            CheckEveryoneIsReady();
        }
    }

    /// <summary>
    /// Host only. It needs the minimum player count and every toggle in the lobby menu on, and it
    /// returns at the first toggle that is off. The match starts once, because loadingScene blocks
    /// later calls.
    /// </summary>
    private void CheckEveryoneIsReady()
    {
        if (loadingScene || !MatchmakingSystem.IsHostClient || lobbyMenu == null)
        {
            return;
        }

        if (ConnectedLobby.Players.Count < MatchmakingSystem.MinimumGamePlayers)
        {
            return;
        }

        bool allReady = true;

        foreach (var readyToggle in lobbyMenu.ReadyStateToggleButtons)
        {
            if (!readyToggle.isOn)
            {
                allReady = false;
                return;
            }
        }
        if (!loadingScene && allReady)
        {
            AllPlayersReady?.Invoke();
            matchmakingSystem.PlayOnlineMatch();
            loadingScene = true;
        }
    }

    /// <summary>
    /// Re-runs Awake and Start on the surviving instance so scene objects such as the lobby menu
    /// are found and subscribed again. Reloading the main menu clears the cancelled flag and makes
    /// the menu the active scene.
    /// </summary>
    private void SceneLoadEventCompleted(string loadedScenesName)
    {
        if(loadedScenesName == "Main Menu")
        {
            OnlineMatchCancelledDuringLoad = false;
            if (SceneManager.loadedSceneCount > 1 && SceneManager.GetActiveScene().name != "Main Menu")
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName("Main Menu"));
            }
        }

        nonPersistentEventCallbacksRegistered = false;
        Awake();
        Start();
        loadingScene = false;

        // When several scenes are loaded and the main menu is active, the active scene switches to
        // the other named scene.
        if (SceneManager.loadedSceneCount > 1 && SceneManager.GetActiveScene().name == "Main Menu")
        {
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("Kinectris"));
        }
    }

    /// <summary>
    /// Handles Unity's own scene-loaded event. While online it returns, because the networked
    /// load-completed overload below handles the reload.
    /// </summary>
    private void SceneLoadEventCompleted(Scene scene, LoadSceneMode loadSceneMode)
    {
        if(MatchmakingSystem.IsOnline) return;
        SceneLoadEventCompleted(scene.name);
    }

    /// <summary>
    /// Fires when a networked scene load completes, and also clears the ready state.
    /// </summary>
    private void SceneLoadEventCompleted(string sceneName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut)
    {
        SceneLoadEventCompleted(sceneName);
        ResetReadyStateVariables();
    }

    /// <summary>
    /// Holds the negative codes ConvertCharToInt returns for a decimal point and for other
    /// non-digits.
    /// </summary>
    public enum CharConversionCodes
    {
        InvalidCharacter = -1,
        DecimalPoint = -2,
        Count = 2
    }

    /// <summary>
    /// Parses the integer part with ConvertStringToInt and builds the fraction by adding 0.1^(n)
    /// once per unit of each digit. "3.25" gives 3, then 3.2, then about 3.25. Only the part after
    /// the first '.' is read, so "1.2.3" gives 1.2, and a non-digit in it returns -1.
    /// </summary>
    public float ConvertStringToFloat(string stringToConvert)
    {
        bool containsDecimalPoint = stringToConvert.Contains('.');
        string[] numberSections = stringToConvert.Split('.');

        int nonDecimalNumber = ConvertStringToInt(numberSections[0]);

        float convertedFloat = nonDecimalNumber;

        if (containsDecimalPoint)
        {
            for (int i = 0; i < numberSections[1].Length; i++)
            {
                if (!char.IsDigit(numberSections[1][i]))
                {
                    return -1.0f;
                }

                int digit = ConvertCharToInt(numberSections[1][i]);
                float inc = Mathf.Pow(0.1f, i + 1);

                for (int j = 0; j < digit; j++)
                {
                    convertedFloat += inc;
                }
            }
        }

        return convertedFloat;
    }

    /// <summary>
    /// Accepts only digits and no sign; an empty string gives 0 and any non-digit gives -1. "407"
    /// builds up as 4, then 40, then 407.
    /// </summary>
    public int ConvertStringToInt(string stringToConvert)
    {
        int convertedInt = 0;

        for (int i = 0; i < stringToConvert.Length; i++)
        {
            if (!char.IsDigit(stringToConvert[i]))
            {
                return -1;
            }

            if(i == 0)
            {
                convertedInt += ConvertCharToInt(stringToConvert[i]);
            }
            else
            {
                convertedInt = (convertedInt * 10) + ConvertCharToInt(stringToConvert[i]);
            }
        }

        return convertedInt;
    }

    /// <summary>
    /// Returns -2 for '.', -1 for any other non-digit, and the digit's value otherwise.
    /// </summary>
    public int ConvertCharToInt(char character)
    {
        if (!char.IsDigit(character))
        {
            if(character == '.')
            {
                return (int)CharConversionCodes.DecimalPoint;
            }
            return (int)CharConversionCodes.InvalidCharacter;
        }
        else
        {
            if(character == '0')
            {
                return 0;
            }
            else if(character == '1')
            {
                return 1;
            }
            else if (character == '2')
            {
                return 2;
            }
            else if (character == '3')
            {
                return 3;
            }
            else if (character == '4')
            {
                return 4;
            }
            else if (character == '5')
            {
                return 5;
            }
            else if (character == '6')
            {
                return 6;
            }
            else if (character == '7')
            {
                return 7;
            }
            else if (character == '8')
            {
                return 8;
            }
            else
            {
                return 9;
            }
        }
    }

    /// <summary>
    /// The values are laid out so that a host base of 0 or a joining-client base of 3, plus 1 for
    /// loading or 2 for in-match, names each case. Reordering them breaks that arithmetic in
    /// AnotherClientDisconnected.
    /// </summary>
    public enum DisconnectScenarios
    {
        HostDisconnectedInMainMenu = 0,
        HostDisconnectedWhileLoading = 1,
        HostDisconnectedFromMatch = 2,
        JoiningClientDisconnectedInMainMenu = 3,
        JoiningClientDisconnectedWhileLoading = 4,
        JoiningClientDisconnectedFromMatch = 5
    }
}
