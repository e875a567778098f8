using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Unity.Services.Lobbies.Models;
using System.Collections.Generic;

/// <summary>
/// The lobby menu that lets clients host a lobby, search for other lobbies, and leave a lobby.
/// </summary>
public class LobbyMenu : Menu
{
    [SerializeField, Tooltip("The input field component that's used for entering a lobby's name.")]
    private TMP_InputField lobbyTextInputField = null;

    //Create
    [Header("Hosting a Lobby")]
    [SerializeField, Tooltip("The parent game-object that contains all the host settings related game-objects.")]
    private GameObject hostSettingsArea = null;
    [SerializeField, Tooltip("The game-object that contains all the settings for hosting a new lobby.")]
    private GameObject hostSettings = null;
    [SerializeField, Tooltip("The game-object that displays a message on-screen while a lobby is in the process of being created.")]
    private GameObject hostingLobbyMessage = null;
    [SerializeField, Tooltip("The text component that displays a lobby's intended name when hosting.")]
    private TextMeshProUGUI lobbyNameSetting = null;
    [SerializeField, Tooltip("The input field component that's used for entering a lobby's password when hosting a lobby.")]
    private TMP_InputField hostPasswordInputField = null;
    [SerializeField, Tooltip("The button that verifies a new lobby should be created.")]
    private Button confirmCreateLobbyButton = null;
    private Coroutine createLobbyCooldownCoroutine = null;
    private const int maximumTextLength = 20;
    private const int minimumPasswordLength = 8;
    
    //Join
    [Header("Searching for a Lobby")]
    [SerializeField, Tooltip("The base game-object that contains the elements for searching for and creating a lobby.")]
    private GameObject searchBarArea = null;
    [SerializeField, Tooltip("The base game-object that contains the details about the lobbies that have been searched for.")]
    private GameObject lobbySearchResultsArea = null;
    [SerializeField, Tooltip("The game-object that displays a message on-screen while the client is searching for a lobby.")]
    private GameObject searchingMessage = null;
    [SerializeField, Tooltip("The game-objects that display details about individual lobby search results.")]
    private GameObject[] lobbySearchResults = null;
    private string selectedLobbysId = "";
    private string selectedLobbysName = "";
    [SerializeField, Tooltip("The text element that displays a message on-screen after searching for a lobby.")]
    private TextMeshProUGUI searchResultsMessage = null;
    [SerializeField, Tooltip("The game-objects that display the names for each lobby in the lobby search results.")]
    private TextMeshProUGUI[] lobbySearchResultName = null;
    [SerializeField, Tooltip("The game-objects that display the names for each lobby in the lobby search results.")]
    private Image[] lobbySearchResultLockedIcon = null;
    [SerializeField, Tooltip("The game-objects that display the player count for each lobby in the lobby search results.")]
    private TextMeshProUGUI[] lobbySearchResultPlayerCount = null;
    [SerializeField, Tooltip("The game-objects that display the codes for each lobby in the lobby search results.")]
    private TextMeshProUGUI[] lobbySearchResultId = null;
    [SerializeField, Tooltip("The button that initiates a search for a lobby.")]
    private Button searchButton = null;
    [SerializeField, Tooltip("The input field component that's used for entering a lobby's password when joining a lobby.")]
    private TMP_InputField joinPasswordInputField = null;
    [SerializeField, Tooltip("The button for joining a lobby.")]
    private Button joinButton = null;
    [SerializeField, Tooltip("The join lobby button's background image.")]
    private Image joinButtonBackground = null;
    [SerializeField, Tooltip("The game-object that displays a message on-screen while the client is in the process of joining a lobby.")]
    private GameObject joiningLobbyMessage = null;
    private bool isSearchingForALobby = false;
    private float searchCooldownTimer = 0f;
    private float maximumSearchCooldownTimer = 3f;
    private const int createNewLobbyCooldown = 3;
    private bool isJoiningALobby = false;
    private float joinCooldownTimer = 0f;
    private float maximumJoinCooldownTimer = 3f;
    [SerializeField, Tooltip("Contains all the icons that show whether or not a lobby is password protected.")]
    private Sprite[] passwordProtectedIcons = null;
    
    //Connected Lobby (And Match Settings)
    [Header("Connected Lobby")]
    [SerializeField, Tooltip("The base game-object that contains all the current lobby's details.")]
    private GameObject lobbyDetails = null;
    [SerializeField, Tooltip("The text component that displays the lobby's name.")]
    private TextMeshProUGUI connectedLobbyName = null;
    private string savedLobbyPassword = "";
    [SerializeField, Tooltip("The text component that displays the lobby's password.")]
    private TextMeshProUGUI connectedLobbyPassword = null;
    [SerializeField, Tooltip("The parent game-objects that contain all the details about a player in the lobby.")]
    private GameObject[] playerDetails = null;
    [SerializeField, Tooltip("All text components that displays a player's name.")]
    private TextMeshProUGUI[] playerNames = null;
    [SerializeField]
    private Toggle[] readyStateToggleButtons = null;
    /// <summary>
    /// Read-only access; the private setter does nothing.
    /// </summary>
    public Toggle[] ReadyStateToggleButtons
    {
        get
        {
            return readyStateToggleButtons;
        }
        private set { }
    }
    [SerializeField, Tooltip("The icons that can represent the players in the lobby.")]
    private Image[] playerIcons = null;
    [SerializeField, Tooltip("A list of icons that can represent a player.")]
    private Sprite[] selectablePlayerIcons = null;
    [Header("Match Settings")]
    [SerializeField, Tooltip("The match settings menu game-object.")]
    private GameObject matchSettingsMenu = null;
    [SerializeField, Tooltip("The text element that lets a player know they can't change the match settings while readied up.")]
    private GameObject settingsLockedText = null;
    [SerializeField, Tooltip("The image that displays a lock icon across the match settings.")]
    private GameObject matchSettingsLockedImage = null;
    [SerializeField, Tooltip("The image that displays a lock icon across the mutator settings.")]
    private GameObject mutatorSettingsLockedImage = null;
    private UnityEvent onLeaveEvent = new UnityEvent();
    private bool callbacksRegisteredWithEvents = false;
    private GameLobby gameLobby = null;
    private MatchmakingSystem matchmakingSystem = null;
    private ErrorMessage errorMessage = null;


    public override void OnDestroy()
    {
        base.OnDestroy();
        // Stops the create-lobby cooldown coroutine along with any others so none of them touch
        // the button after this object is destroyed.
        StopAllCoroutines();
        createLobbyCooldownCoroutine = null;
    }

    /// <summary>
    /// Opens up the menu, setting all the necessary parent game-objects' states to active.
    /// </summary>
    public override void Open()
    {
        base.Open();

        searchBarArea.SetActive(true);
    }

    /// <summary>
    /// Closes the menu, setting all the necessary parent game-objects' states to inactive.
    /// </summary>
    public override void Close()
    {
        base.Close();

        OnLeave(false);

        selectedLobbysId = "";
        selectedLobbysName = "";
    }

    /// <summary>
    /// Subscribes a method to the on leave event.
    /// </summary>
    /// <param name="callback">The callback method.</param>
    public void SubscribeToOnLeave(UnityAction callback)
    {
        onLeaveEvent.AddListener(callback);
    }

    /// <summary>
    /// DELEGATE Method invoked when the create lobby button is pressed. Initializes the hosting menu for the lobby.
    /// </summary>
    public void OnCreateLobby()
    {
        if (SoftRestart.Restarting)
        {
            errorMessage.SetMessage("The game is restarting, please wait...");
            return;
        }

        if (gameLobby.ConnectedLobby != null)
        {
            errorMessage.SetMessage($"You're already connected to a lobby, cannot create a new one.");
            hostSettingsArea.SetActive(false);
            return;
        }

        // Only spaces are trimmed; tabs and other whitespace remain and count toward the length.
        string lobbyName = lobbyTextInputField.text.Trim(' ');
        if (string.IsNullOrEmpty(lobbyName))
        {
            errorMessage.SetMessage("Cannot create a lobby without a name.");
            hostSettingsArea.SetActive(false);
            return;
        }

        // By this point lobbyName is known to be non-empty; the rule is at most maximumTextLength
        // characters, so 20 passes and 21 fails.
        if (!string.IsNullOrEmpty(lobbyName) && lobbyName.Length > maximumTextLength)
        {
            errorMessage.SetMessage($"The lobby name is too long. The maximum length is: {maximumTextLength} characters.");
            hostSettingsArea.SetActive(false);
            return;
        }

        searchBarArea.SetActive(false);
        hostSettingsArea.SetActive(true);
        hostSettings.SetActive(true);
        lobbyNameSetting.text = lobbyName;
    }

    /// <summary>
    /// DELEGATE Method invoked when the confirm host/create lobby button is pressed. 
    /// </summary>
    public void OnConfirmHostingLobby()
    {
        if (gameLobby.ConnectedLobby != null)
        {
            errorMessage.SetMessage($"You're already connected to a lobby, cannot create a new one.");
            return;
        }

        string lobbyPassword = hostPasswordInputField.text.Trim(' ');
        // A field holding only spaces trims to empty; that is rejected here rather than silently
        // hosting with no password.
        if (hostPasswordInputField.text != "" && string.IsNullOrEmpty(lobbyPassword))
        {
            errorMessage.SetMessage("The password is invalid. Lowercase or uppercase letters, and digits are all valid.");
            return;
        }

        // An empty password is allowed and means no password; any non-empty one must reach the
        // minimum length.
        if (!string.IsNullOrEmpty(lobbyPassword) && lobbyPassword.Length < minimumPasswordLength)
        {
            errorMessage.SetMessage($"The password is too short. The minimum length is: {minimumPasswordLength} characters.");
            return;
        }

        OnHost(lobbyPassword);
    }

    /// <summary>
    /// Method invoked when the cancel host lobby button is pressed. Doesn't host a lobby and closes the host settings.
    /// </summary>
    public void OnCancelHostingLobby()
    {
        hostSettingsArea.SetActive(false);
        searchBarArea.SetActive(true);
    }

    /// <summary>
    /// Method invoked when the confirm create lobby button is pressed. Initializes a coroutine to prevent multiple lobbies from getting created or to DDOS.
    /// </summary>
    public void StartCreateLobbyCooldown()
    {
        confirmCreateLobbyButton.interactable = false;

        // Any cooldown already running is stopped first, so only one coroutine can re-enable the
        // button and the full delay restarts from this press.
        if (createLobbyCooldownCoroutine != null)
        {
            StopCoroutine(createLobbyCooldownCoroutine);
            createLobbyCooldownCoroutine = null;
        }

        createLobbyCooldownCoroutine = StartCoroutine(CreateNewLobbyCooldown());

        IEnumerator CreateNewLobbyCooldown()
        {
            yield return new WaitForSeconds(createNewLobbyCooldown);

            confirmCreateLobbyButton.interactable = true;
        }
    }

    /// <summary>
    /// DELEGATE Method invoked when the search for lobby button is pressed. Checks if lobbies exist with the specified name.
    /// </summary>
    public async void OnSearch()
    {
        if (SoftRestart.Restarting)
        {
            errorMessage.SetMessage("The game is restarting, please wait...");
            return;
        }

        if (isSearchingForALobby || searchCooldownTimer > 0)
        {
            return;
        }

        if (gameLobby.ConnectedLobby != null)
        {
            errorMessage.SetMessage("Please leave the current lobby before searching for another.");
            return;
        }

        string lobbyName = lobbyTextInputField.text.Trim(' ');

        if (string.IsNullOrEmpty(lobbyName))
        {
            errorMessage.SetMessage("Cannot search for a lobby without a name.");
            return;
        }

        if (!string.IsNullOrEmpty(lobbyName) && lobbyName.Length > maximumTextLength)
        {
            errorMessage.SetMessage($"The lobby name is too long. The maximum length is: {maximumTextLength} characters.");
            return;
        }

        isSearchingForALobby = true;
        // The cooldown is set before the search starts, but SearchCooldown only counts it down
        // once isSearchingForALobby is false, so the 3 seconds run from when the search finishes.
        searchCooldownTimer = maximumSearchCooldownTimer;

        searchButton.interactable = false;
        searchingMessage.SetActive(true);

        List<Lobby> foundLobbies = await matchmakingSystem.SearchForLobby(lobbyName, QueryFilter.OpOptions.CONTAINS);

        searchingMessage.SetActive(false);
        isSearchingForALobby = false;

        ShowLobbies(foundLobbies);
    }

    /// <summary>
    /// DELEGATE Method invoked when a lobby search result is selected. Saves the lobby's details if the player attempts to join that lobby.
    /// </summary>
    /// <param name="selectedSearchResult">The number of the selected lobby search result.</param>
    public void OnSelectLobby(LobbySearchResult selectedSearchResult)
    {
        selectedLobbysId = selectedSearchResult.LobbyID.Trim(' ');
        selectedLobbysName = selectedSearchResult.LobbyName.Trim(' ');

        joinPasswordInputField.gameObject.SetActive(true);
        joinButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// DELEGATE method invoked when the join button is pressed. Attempts to join the selected lobby if the client isn't already in one, and if the client is not already joining one.
    /// </summary>
    public async void OnJoin()
    {
        if (SoftRestart.Restarting)
        {
            errorMessage.SetMessage("The game is restarting, please wait...");
            return;
        }

        // Authentication runs before any of the local checks, so even a join that is about to be
        // rejected for a missing selection still waits on it.
        var authenticationSucceeded = await matchmakingSystem.Authenticate();

        if (!authenticationSucceeded) return;

        if (gameLobby.ConnectedLobby != null)
        {
            errorMessage.SetMessage("Please leave the current lobby before joining a new one.");
            return;
        }

        // This check comes after an await, so a second press made while authenticating can reach
        // here only once the first press has set the flag.
        if (isJoiningALobby)
        {
            return;
        }

        if (string.IsNullOrEmpty(selectedLobbysId))
        {
            errorMessage.SetMessage("Please select a lobby to join.");
            return;
        }

        if (string.IsNullOrEmpty(selectedLobbysName))
        {
            errorMessage.SetMessage("The selected lobby was not chosen successfully, please try again.");
            return;
        }

        string lobbyPassword = joinPasswordInputField.text.Trim(' ');
        // Same rule as hosting: whitespace-only is rejected, empty means no password, otherwise at
        // least minimumPasswordLength characters.
        if (joinPasswordInputField.text != "" && string.IsNullOrEmpty(lobbyPassword))
        {
            errorMessage.SetMessage("The password is invalid. Lowercase & uppercase letters, and digits are all valid.");
            return;
        }

        if (!string.IsNullOrEmpty(lobbyPassword) && lobbyPassword.Length < minimumPasswordLength)
        {
            errorMessage.SetMessage($"The password is too short. The minimum length is: {minimumPasswordLength} characters.");
            return;
        }

        isJoiningALobby = true;
        // As with searching, the join cooldown only starts counting down after JoinGame returns
        // and isJoiningALobby is cleared.
        joinCooldownTimer = maximumJoinCooldownTimer;
        ToggleJoinButton(false);        

        searchBarArea.SetActive(false);
        lobbySearchResultsArea.SetActive(false);
        joiningLobbyMessage.SetActive(true);

        await gameLobby.JoinGame(selectedLobbysId, selectedLobbysName, lobbyPassword);

        isJoiningALobby = false;
        
        joiningLobbyMessage.SetActive(false);

        //The function and/or program ended prematurely, stop continuing the game-state update.
        if(!parentMenu.gameObject.activeInHierarchy || !gameObject.activeInHierarchy)
        {
            if (gameLobby.ConnectedLobby != null)
            {
                matchmakingSystem.DisconnectClient.Invoke(matchmakingSystem.PlayerNetworkId);
            }

            return;
        }

        if (gameLobby.ConnectedLobby != null)
        {
            savedLobbyPassword = lobbyPassword;

            lobbySearchResultsArea.SetActive(false);
            selectedLobbysId = "";
            selectedLobbysName = "";

            lobbyDetails.SetActive(true);
            MatchSettings.ToggleMenu(true);
            lobbyTextInputField.text = "";
            RefreshLobbyDetails();
        }
        else
        {
            searchBarArea.SetActive(true);
            lobbySearchResultsArea.SetActive(true);
        }
    }

    /// <summary>
    /// DELEGATE Method invoked when the ready button is pressed.
    /// </summary>
    public void OnReady()
    {
        gameLobby.ReadyUp();
    }

    /// <summary>
    /// DELEGATE Method invoked when the leave button is pressed, or by-passed to eject the local client from the lobby.
    /// </summary>
    /// <param name="invokedByButton">Whether or not this was invoked by the button press (false, if ejected by host).</param>
    public async void OnLeave(bool invokedByButton)
    {
        // Close calls this even when the references were never found, so it returns early instead
        // of throwing.
        if (!gameLobby || !matchmakingSystem) return;

        // Only a button press asks for confirmation; ejection by the host and Close leave
        // immediately.
        if (invokedByButton)
        {
            if (!await ConfirmChoiceMenu.WaitForPlayerConfirmation())
            {
                return;
            }
        }

        onLeaveEvent?.Invoke();

        // Only the local player's own slot is reset here; the other slot keeps whatever was last
        // shown.
        ResetPlayerDetails(matchmakingSystem.PlayerIndex);

        lobbyDetails.SetActive(false);
        MatchSettings.ToggleMenu(false);
        matchSettingsLockedImage.SetActive(false);
        mutatorSettingsLockedImage.SetActive(false);
        settingsLockedText.SetActive(false);

        searchBarArea.SetActive(true);
    }

    /// <summary>
    /// Method used to display a list of matching lobbies based on the search parameters.
    /// </summary>
    public void ShowLobbies(List<Lobby> searchResults)
    {
        hostSettingsArea.SetActive(false);
        lobbyDetails.SetActive(false);
        MatchSettings.ToggleMenu(false);
        lobbySearchResultsArea.SetActive(true);

        selectedLobbysId = "";
        selectedLobbysName = "";
        joinPasswordInputField.gameObject.SetActive(false);
        joinButton.gameObject.SetActive(false);

        // lobbySearchResultName, lobbySearchResultLockedIcon, lobbySearchResultPlayerCount and
        // lobbySearchResultId are indexed alongside lobbySearchResults and must be at least as
        // long.
        for (int lobbyNumber = 0; lobbyNumber < lobbySearchResults.Length; lobbyNumber++)
        {
            // Slots past the end of the results are hidden, so at most lobbySearchResults.Length
            // lobbies are shown and any extra results are dropped.
            if (searchResults == null || searchResults.Count == 0 || lobbyNumber >= searchResults.Count)
            {
                lobbySearchResults[lobbyNumber].SetActive(false);
            }
            else
            {
                // The "no lobbies" message is hidden only when there is at least one result;
                // otherwise the check after the loop shows it.
                searchResultsMessage.gameObject.SetActive(false);
                lobbySearchResults[lobbyNumber].SetActive(true);

                lobbySearchResultName[lobbyNumber].text = searchResults[lobbyNumber].Name;
                // HasPassword converts to 0 or 1, so passwordProtectedIcons needs at least two
                // sprites: index 0 for an open lobby, index 1 for a password-protected one.
                lobbySearchResultLockedIcon[lobbyNumber].sprite = passwordProtectedIcons[Convert.ToInt32(searchResults[lobbyNumber].HasPassword)];
                lobbySearchResultPlayerCount[lobbyNumber].text = searchResults[lobbyNumber].Players.Count.ToString() + "/" + searchResults[lobbyNumber].MaxPlayers.ToString();
                lobbySearchResultId[lobbyNumber].text = searchResults[lobbyNumber].Id;
            }
        }

        if (searchResults == null || searchResults.Count == 0)
        {
            searchResultsMessage.gameObject.SetActive(true);
            searchResultsMessage.text = "No lobbies were found";
        }
    }

    /// <summary>
    /// Method to re-display the current connected lobby's details in the lobby menu, such as after exiting in-game and returning back to the lobby.
    /// </summary>
    public void DisplayConnectedLobby()
    {
        // This may be called before the object's own Awake has run, so the references are looked
        // up here; callbacksRegisteredWithEvents keeps the event subscriptions from being added
        // twice.
        Awake(); //Ensure all variables have been assigned.

        if (!gameLobby || gameLobby.ConnectedLobby == null) return;

        Open();

        searchBarArea.SetActive(false);
        lobbyDetails.SetActive(true);
        MatchSettings.ToggleMenu(true);
        RefreshLobbyDetails();
    }

    /// <summary>
    /// Method used to toggle a player's ready state toggle button, enabling or disabling it, to reflect their ready state.
    /// </summary>
    /// <param name="playerIndex">The player's index.</param>
    /// <param name="readyState">Whether or not the player is ready.</param>
    public void ReadyStateChanged(int playerIndex, bool readyState)
    {
        // An index past the toggles, or an empty toggle slot, is ignored; a negative index is not
        // checked and would throw.
        if(playerIndex >= readyStateToggleButtons.Length || readyStateToggleButtons[playerIndex] == null)
        {
            return;
        }

        readyStateToggleButtons[playerIndex].isOn = readyState;
    }

    /// <summary>
    /// Method to refresh the lobby's details. Useful when a player leaves the lobby while the client is already in the lobby.
    /// </summary>
    public void RefreshLobbyDetails()
    {
        if (!gameLobby || gameLobby.ConnectedLobby == null) return;

        connectedLobbyName.text = gameLobby.ConnectedLobby.Name;
        connectedLobbyPassword.text = savedLobbyPassword;

        foreach (Unity.Services.Lobbies.Models.Player playerData in gameLobby.ConnectedLobby.Players)
        {
            // Players whose lobby data lacks the name or network ID keys are skipped and their
            // slot stays as it was.
            if (playerData.Data == null || !playerData.Data.ContainsKey(gameLobby.PlayerNameKey) || !playerData.Data.ContainsKey(gameLobby.PlayersNetworkIdKey))
            {
                continue;
            }

            // Only two slots exist: the lobby's host always goes in slot 0 and every other player
            // in slot 1, so a third player would overwrite the second player's row.
            int playerLobbyIndex = 0;

            if (playerData.Id != gameLobby.ConnectedLobby.HostId)
            {
                playerLobbyIndex = 1;
            }

            if (playerDetails[playerLobbyIndex] == null)
            {
                continue;
            }

            playerDetails[playerLobbyIndex].SetActive(true);

            playerNames[playerLobbyIndex].text = playerData.Data[gameLobby.PlayerNameKey].Value;
            // The icon is picked by slot, not by player, so the host always gets the first
            // selectable icon and the other player the second.
            playerIcons[playerLobbyIndex].sprite = selectablePlayerIcons[playerLobbyIndex];
        }
    }

    /// <summary>
    /// Method invoked when the object initializes. Finds the necessary components within the scene.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (!gameLobby)
        {
            gameLobby = GameLobby.Singleton ?? FindAnyObjectByType<GameLobby>();
        }

        if (!matchmakingSystem)
        {
            matchmakingSystem = MatchmakingSystem.Singleton ?? FindAnyObjectByType<MatchmakingSystem>();
        }

        if (!errorMessage)
        {
            errorMessage = ErrorMessage.Singleton ?? FindAnyObjectByType<ErrorMessage>();
        }

        //Ensure each event is only subscribed to once, based on whether or not the client gets everything retrieved when the object initializes or submenu opens.
        if (!callbacksRegisteredWithEvents)
        {
            gameLobby.SubscribeToClientDisconnected(ClientDisconnected);
            gameLobby.SubscribeToAnotherClientDisconnected(AnotherClientDisconnected);
            gameLobby.SubscribeToPlayerReadyEvent(PlayerReady);

            callbacksRegisteredWithEvents = true;
        }
    }

    /// <summary>
    /// Method invoked once when the object initializes.
    /// </summary>
    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Method invoked per frame if the object is enabled.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        
        SearchCooldown();
        JoinCooldown();
    }

    /// <summary>
    /// Method invoked when hosting is confirmed, authenticates the client before creating a new lobby.
    /// </summary>
    /// <param name="lobbyPassword">The lobby's password.</param>
    private async void OnHost(string lobbyPassword)
    {
        var authenticationSucceeded = await matchmakingSystem.Authenticate();

        if (!authenticationSucceeded) return;

        // Re-checked after the await because a lobby may have been joined or created while
        // authentication was pending.
        if (gameLobby.ConnectedLobby != null)
        {
            return;
        }

        hostSettings.SetActive(false);
        hostingLobbyMessage.SetActive(true);

        await gameLobby.HostGame(lobbyNameSetting.text, lobbyPassword);
        
        hostingLobbyMessage.SetActive(false);

        //The function and/or program ended prematurely, stop continuing the game-state update.
        if (!parentMenu.gameObject.activeInHierarchy || !gameObject.activeInHierarchy)
        {
            if (gameLobby.ConnectedLobby != null)
            {
                matchmakingSystem.DisconnectClient.Invoke(matchmakingSystem.PlayerNetworkId);
            }

            return;
        }

        if (gameLobby.ConnectedLobby != null)
        {
            savedLobbyPassword = lobbyPassword;

            lobbySearchResultsArea.SetActive(false);
            hostSettingsArea.SetActive(false);

            lobbyDetails.SetActive(true);
            MatchSettings.ToggleMenu(true);
            selectedLobbysId = "";
            selectedLobbysName = "";
            lobbyTextInputField.text = "";
            RefreshLobbyDetails();
        }
        else
        {
            hostSettings.SetActive(true);
        }
    }

    /// <summary>
    /// DELEGATE Method invoked when the local client disconnects from the lobby.
    /// </summary>
    private void ClientDisconnected(ulong clientNetworkId)
    {
        CloseLobbyUI();
    }

    /// <summary>
    /// DELEGATE Method invoked when another client disconnects from the lobby.
    /// </summary>
    private void AnotherClientDisconnected(ulong playerNetworkId)
    {
        // ConnectedPlayers maps a network ID to the slot index that gets reset.
        if (!gameLobby.ConnectedPlayers.ContainsKey(playerNetworkId)) return;

        gameLobby.ConnectedPlayers.TryGetValue(playerNetworkId, out int playerIndex);

        ResetPlayerDetails(playerIndex);
    }

    /// <summary>
    /// DELEGATE Method invoked when a player's ready state changes.
    /// </summary>
    private void PlayerReady()
    {
        // This flips the lock display on every ready change instead of reading the actual ready
        // state, so it stays correct only if every change raises the event exactly once.
        ToggleEditSettingsText(!settingsLockedText.activeSelf);
    }
    
    /// <summary>
    /// The search cooldown timer within the update method. Used to limit how often the client or other clients can search for lobbies.
    /// </summary>
    private void SearchCooldown()
    {
        if (isSearchingForALobby || searchCooldownTimer <= 0f) return;

        searchCooldownTimer -= Time.deltaTime;

        if (searchCooldownTimer <= 0 && searchButton)
        {
            searchButton.interactable = true;
        }
    }
   
    /// <summary>
    /// The join cooldown timer within the update method. Used to limit how often the client or other clients can join lobbies.
    /// </summary>
    private void JoinCooldown()
    {
        if (isJoiningALobby || joinCooldownTimer <= 0f) return;

        joinCooldownTimer -= Time.deltaTime;

        if (joinCooldownTimer <= 0 && joinButton)
        {
            ToggleJoinButton(true);
        }
    }

    /// <summary>
    /// Method to toggle the join button and it's background image's transparency.
    /// </summary>
    private void ToggleJoinButton(bool enabled)
    {
        joinButton.interactable = enabled;

        // Color is a struct, so the copy is changed and then written back; the button shows at
        // half opacity while disabled.
        var color = joinButtonBackground.color;
        if (enabled)
        {
            color.a = 1f;
        }
        else
        {
            color.a = 0.5f;
        }

        joinButtonBackground.color = color;
    }

    /// <summary>
    /// Method to toggle whether or not the match and/or mutator settings locked game-objects' active state.
    /// </summary>
    private void ToggleEditSettingsText(bool enabled)
    {
        // Joining clients never show or hide the lock indicators; only the hosting side toggles
        // them.
        if (MatchmakingSystem.IsJoiningClient)
        {
            return;
        }

        settingsLockedText.SetActive(enabled);
        matchSettingsLockedImage.SetActive(enabled);
        mutatorSettingsLockedImage.SetActive(enabled);
    }

    /// <summary>
    /// Method used to reset a player's details in the lobby, such as names, icons, ready state, and game-object active-states.
    /// </summary>
    /// <param name="playerIndex">The player's index.</param>
    private void ResetPlayerDetails(int playerIndex)
    {
        // Each array is bounds- and null-checked on its own, so the arrays may differ in length.
        if(playerIndex < playerNames.Length && playerNames[playerIndex] != null)
        {
            playerNames[playerIndex].text = "Player";
        }

        if(playerIndex < playerIcons.Length && playerIcons[playerIndex] != null)
        {
            playerIcons[playerIndex].sprite = null;
        }

        ReadyStateChanged(playerIndex, false);

        if(playerIndex < playerDetails.Length && playerDetails[playerIndex] != null)
        {
            playerDetails[playerIndex].SetActive(false);
        }
    }

    /// <summary>
    /// Method used to close the connected lobby UI.
    /// </summary>
    private void CloseLobbyUI()
    {
        if (lobbyDetails)
        {
            lobbyDetails.SetActive(false);
        }

        MatchSettings.ToggleMenu(false);
        ClearlobbyDetails();
        
        if (searchBarArea)
        {
            searchBarArea.SetActive(true);
        }
    }

    /// <summary>
    /// Method used to clear the lobby's details.
    /// </summary>
    private void ClearlobbyDetails()
    {
        savedLobbyPassword = "";
        lobbyTextInputField.text = "";

        connectedLobbyName.text = "";
        connectedLobbyPassword.text = "";

        // Both slots, 0 for the host and 1 for the other player, are always cleared.
        ResetPlayerDetails(0);
        ResetPlayerDetails(1);
    }
}
