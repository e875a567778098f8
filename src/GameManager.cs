using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>The primary script within the level that regulates the functionality of the game. Key functionality includes turn advancements, match resets, power-up collection, counter placements, checking to end matches, etc.</summary>
public class GameManager : NetworkBehaviour
{
    // Properties //

    /// <summary>Are the game's functions finished running and has it ended?</summary>
    public bool GameOver { get; private set; } = false;
    /// <summary>Is the match taking place online?</summary>
    public bool OnlineMatch { get; private set; } = false;

    /// <summary>The amount of score players have to amass to end the match.</summary>
    public int ScoreToWin { get; private set; } = 4;
    /// <summary>The maximum amount of turns allowed in the game until it ends and results are showed.</summary>
    public int MaximumTurns { get; private set; } = 100;

    /// <summary>All the tiles within the grid. Stores the data of all tiles, includes information about the states tiles are in such as occupied or power-up isolation.</summary>
    public Tile[] Tiles { get; private set; }= null;
    /// <summary>The total amount of tiles within the level.</summary>
    public int TotalTileCount { get; private set; } = 0;

    /// <summary>The current turn of the level, also referred to as move count.</summary>
    public int Turn { get; private set; } = 1;
    /// <summary>The amount of time, in seconds, that has elapsed since the level has started.</summary>
    public float MatchTime { get; private set; } = 0.0f;

    /// <summary>Storage of the cross player, includes all the required information such as score and chosen power-ups.</summary>
    public Player Cross { get; private set; } = null;
    /// <summary>Storage of the circle player, includes all the required information such as score and chosen power-ups.</summary>
    public Player Circle { get; private set; } = null;

    /// <summary>For online matches, is the player chosen as the host or the client. The host player will always be chosen as the cross player (crosses) while the client player will always be chosen as the circle player (circles).</summary>
    public Player ChosenPlayer { get; private set; } = null;
    /// <summary>For online matches, is it My (as the client) or Your (as the host) turn to make a move?</summary>
    public Player WhoseTurnIsIt
    {
        get { return whoseTurnIsIt; }
        private set { whoseTurnIsIt = value; }
    }
    /// <summary>Represents which player's network object belongs to us.</summary>
    public Player ThisPlayer
    {
        // As the Server / Host, you are always the cross player (index 0). As a joining Client, you are always the circle player (index 1).
        get { return !MatchmakingSystem.IsOnline ? whoseTurnIsIt : ChosenPlayer; }
        private set { }
    }
    /// <summary>The index of the player whose turn it is next.</summary>
    public int NextPlayersTurn { get; private set; } = -1;
    
    /// <summary>The number of connected players in a local / online match. Local matches use either the minimum amount of connected players as specified in the game configuration, or otherwise the maximum amount of allowed players.</summary>
    public int PlayerCount { get; private set; } = 0; // For local matches, this represents the number of players manually chosen for a local match.

    public delegate void EndTurnEventDelegate();
    /// <summary>Optional events to perform at the end of a turn such as further UI elements that handle triggering a match ending.</summary>
    public UnityEvent EndTurnEvent { get; set; } = new();

    public delegate IEnumerator EndTurnCoroutineDelegate();

    /// <summary>Optional events to perform at the end of a match / announcing of match results.</summary>
    public UnityEvent MatchEndEvent { get; set; } = new();
    
    /// <summary>Optional event to perform after resetting a match, such as resetting variables of mutators in between rounds.</summary>
    public UnityEvent GameResetEvent { get; set; } = new();
    
    // Fields //
    
    /// <summary>The solutions script which determines the Win-conditions each player must fulfill to score a point.</summary>
    private Solutions solutionsScript = null;
    [SerializeField, Tooltip("The UI element that displays the results of a match once it's finished.")] private GameOverMenu gameOverMenu = null;

    private Player whoseTurnIsIt = null;
    
    [SerializeField] private GameObject[] tileObjects = null;
    private int targetTileCount = 0;

    private TextMeshProUGUI currentTurnNumber = null;
    [SerializeField, Tooltip("The UI text elements that displays how much score is needed to end a match.")] private TextMeshProUGUI scoreToWinText = null;
    [SerializeField, Tooltip("The UI text element that displays the maximum number of turns allowed in a match before it ends.")] private TextMeshProUGUI maximumTurnsText = null;
    private TextMeshProUGUI tileCoordinatesText = null;
    [SerializeField, Tooltip("The button within the side-panel that restarts the match.")] private GameObject sidePanelRestartButton = null;

    [SerializeField, Tooltip("The UI text element that shows if the highlighted counter's name.")] private TextMeshProUGUI counterNameText = null;
    [SerializeField, Tooltip("The UI text element that shows if the highlighted counter's type.")] private TextMeshProUGUI counterTypeText = null;
    [SerializeField, Tooltip("The UI text element that shows if the highlighted counter's weight.")] private TextMeshProUGUI counterWeightText = null;
    [SerializeField, Tooltip("The UI text element that shows if the highlighted counter's owner.")] private TextMeshProUGUI counterOwnerText = null;
    [SerializeField, Tooltip("The UI text element that shows if the highlighted counter is tethered.")] private TextMeshProUGUI counterTetherStateText = null;

    /// <summary>
    /// This blocks TakeTurn while an end of turn is still awaiting its score and delay steps.
    /// </summary>
    private bool processingEndTurnEvent = false;
    private bool registeredEventCallbacks = false;
    private bool endMatchRPCSent = false;

    [SerializeField, Tooltip("The counter mimic prefab variant that looks like a normal counter but without any behaviours.")] private GameObject counterMimic = null;

    private LoadingScreen loadingScreen = null;
    private Animator tileGridAnimator = null;

    /// <summary>
    /// This offset is (0, 0, -2).
    /// </summary>
    public static Vector3 VFXOffset { get; private set; } = Vector3.back * 2.0f;
    private GameObject counterParent = null;

    private CursorScript cursorScript = null;
    
    private SidePanelMenuButtons sidePanelMenuButtons = null;
    private Animator sidePanelAnimator = null;
    private Timeline timeline = null;

    private MutatorManager mutatorManager = null;
    [SerializeField] private SelectionWheel powerUpWheel = null;
    
    private GameLobby gameLobby = null;
    private MatchmakingSystem matchmakingSystem = null;
    
    // Methods //

    /// <summary>
    /// Resets the game-state back to initial settings as if the round has just begun.
    /// </summary> 
    public void ResetGame()
    {
        // Use a local reset if not connected to a game lobby or actively within an online match.
        if (!gameLobby || gameLobby.ConnectedLobby == null || !MatchmakingSystem.IsOnline)
        {
            RestartGame();
        }
        // Use an online reset otherwise.
        else if (MatchmakingSystem.IsHostClient)
        {
            ResetGameClientRpc();
        }
        else if (MatchmakingSystem.IsJoiningClient)
        {
            ResetGameServerRpc();
        }
    }
    // End of Reset Game.

    /// <summary>
    /// Executes a new turn by taking into account counter placements, or whether the player is wanting to place a new counter on the grid or use their power-ups.
    /// </summary>
    /// <param name="playerTakingTurn">Which player is taking the turn?</param>
    /// <param name="pressedTileIndex">The tile being pressed, which is either used to take a turn or used as a target for a power-up.</param>
    public void TakeTurn(string playerTakingTurn, int pressedTileIndex)
    {
        // Clients cannot take turns.
        if (MatchmakingSystem.IsJoiningClient) return;

        // Ignore tiles that don't exist within the grid.
        if (Tiles == null || pressedTileIndex < 0 || pressedTileIndex >= Tiles.Length || Tiles[pressedTileIndex] == null)
            return;

        // Ignore taking turns if the match has ended.
        if (GameOver || processingEndTurnEvent || Counter.AreAnyCountersMoving || ((playerTakingTurn != "") && playerTakingTurn != WhoseTurnIsIt.Name))
            return;

        // Attempt to use the selected power-up on the pressed tile, which may also request a counter to be placed.
        bool placeCounterAfterPowerUp = false;
        bool usedPowerUp = false;
        if (WhoseTurnIsIt.SelectedPowerUp != null)
        {
            usedPowerUp = WhoseTurnIsIt.UsePowerUp(pressedTileIndex, ref placeCounterAfterPowerUp);
            // A power-up that cannot be used on this tile cancels the whole turn, and no counter
            // is placed.
            if (!usedPowerUp) return;
        }

        // Place a counter if requested by the power-up, or if no power-up was used and the tile supports a counter.
        bool placedCounter = false;
        // After a successful power-up, a counter is placed only if the power-up asks for one.
        // Without a power-up, the tile has to pass the placement rule.
        if (placeCounterAfterPowerUp || (VerifyCounterPlacement(pressedTileIndex) && !usedPowerUp))
        {
            PlacePlayerCounter(pressedTileIndex);
            placedCounter = true;
        }

        // Nothing happened this turn, so there is nothing to end.
        if (!placedCounter && !usedPowerUp) return;

        // Scores are worked out only on the host or in a local match, because joining clients have
        // already returned at the top of this method.
        solutionsScript.CalculateScores(Tiles[pressedTileIndex], true);

        if (!MatchmakingSystem.IsOnline)
        {
            EndTurn();
        }
        else if (MatchmakingSystem.IsHostClient)
        {
            // In Netcode a host is also a client, so this ClientRpc runs EndTurn on the host as
            // well as on the joining client. Each peer advances its own Turn and current player.
            EndTurnClientRpc();
        }
    }
    // End of TakeTurn.

    [ServerRpc(RequireOwnership = false)] public void TakeTurnServerRpc(string playerTakingTurn, int pressedTileIndex)
    {
        TakeTurn(playerTakingTurn, pressedTileIndex);
    }

    /// <summary>
    /// Place a new counter on a chosen tile, also checks any power-up implications at the time of placement.
    /// </summary>
    /// <param name="pressedTileIndex">The tile being pressed, usually assigned to a new counter.</param>
    public void PlacePlayerCounter(int pressedTileIndex)
    {
        // Counters are spawned only by the host or in a local match.
        if (MatchmakingSystem.IsJoiningClient) return;

        if (Tiles == null || pressedTileIndex < 0 || pressedTileIndex >= Tiles.Length || Tiles[pressedTileIndex] == null)
            return;

        // The tile is collected before spawning so that any power-up resting on it is removed and
        // unassigned before the new counter claims the tile.
        CollectPowerUp(pressedTileIndex);

        var counter = Counter.Spawn(
            WhoseTurnIsIt.Counter, 
            pressedTileIndex,
            Quaternion.identity
        );
        
        counter.HandleMovementEvents();
        UpdateTileStates();
    }
    // End of PlacePlayerCounter.

    /// <summary>
    /// Updates each tiles interactable state to denote if it can either place a new counter on it, or be a target / isolated by a power-up.
    /// </summary>
    /// <seealso cref="Tile.UpdateInteractableState"/>
    public void UpdateTileStates()
    {
        // Update tile states directly if we're playing a local match.
        if (!MatchmakingSystem.IsOnline)
        {
            UpdateTileStatesLocal();
        }
        // Otherwise, we tell all clients to update their tile states also.
        else if (MatchmakingSystem.IsHostClient)
        {
            UpdateTileStatesClientRpc();
        }
    }
    // End of UpdateTileStates.

    /// <summary>
    /// Update the UI information regarding a counter being highlighted by the pointer, or if it's the first ever placed counter by having the information displayed anyway.
    /// </summary>
    /// <param name="showInfo">Is there a counter and are we highlighting it?</param>
    /// <param name="tileIndex">Which tile are we ready from to determine if there's a counter to present the information of?</param>
    /// <seealso cref="Tile.AssignedCounter"/> <seealso cref="Tile.OnPointerIn"/> <seealso cref="Tile.OnPointerOut"/>
    public void ShowCounterProperties(bool showInfo, int tileIndex)
    {
        // Ignore if we can't find the tile with the index.
        if (tileIndex < 0 || tileIndex >= Tiles.Length || Tiles[tileIndex] == null)
        {
            // An out-of-range index clears only the coordinates. The counter property texts keep
            // whatever state they were in.
            tileCoordinatesText.text = "";
        }
        else // Otherwise, we're good to present coordinates and current counter information.
        {
            tileCoordinatesText.text = Tiles[tileIndex].Coordinates;

            if (showInfo == false || !Tiles[tileIndex].AssignedCounter)
            {
                if (counterNameText) counterNameText.gameObject.SetActive(false);
                if (counterTypeText) counterTypeText.gameObject.SetActive(false);
                if (counterWeightText) counterWeightText.gameObject.SetActive(false);
                if (counterOwnerText) counterOwnerText.gameObject.SetActive(false);
                if (counterTetherStateText) counterTetherStateText.gameObject.SetActive(false);
            }
            else // Otherwise present associated counter values.
            {
                var counter = Tiles[tileIndex].AssignedCounter;
                
                SetPropertyText(counterNameText, counter.Name);
                SetPropertyText(counterTypeText, counter.CounterType.ToString());
                // A counter without a Rigidbody2D passes null, which hides the weight element.
                SetPropertyText(counterWeightText, counter.Rigidbody2D?.mass.ToString());
                SetPropertyText(counterOwnerText, counter.Owner ? counter.Owner.Name : "None");
                SetPropertyText(counterTetherStateText, counter.IsTethered.ToString());
            }
        }
    }
    // End of ShowCounterProperties.
    
    /// <summary>
    /// Used to assist in formatting and showing the given text onto the provided text-mesh pro element.
    /// </summary>
    internal static void SetPropertyText(TextMeshProUGUI propertyText, string propertyValue)
    {
        // If the counter doesn't have the property we want, we hide it and leave the function.
        if (string.IsNullOrEmpty(propertyValue) || propertyValue.ToLower() == "false")
        {
            propertyText.gameObject.SetActive(false);
            return;
        }

        // Leave the element as it is if it's already shown.
        if (propertyText.gameObject.activeInHierarchy) return;

        // Otherwise, we display the information.
        propertyText.gameObject.SetActive(true);

        // Ignore adding a ':' and a ' ' if tooltip already has dots.
        if (propertyText.text.Contains(':'))
            propertyText.text = propertyText.text.Remove(propertyText.text.IndexOf(':'));

        propertyText.text += $": {propertyValue}"; // Add the property's value assigned to it.
    }
    // End of SetPropertyText.
    
    // Event Functions //

    /// <summary>
    /// Grab the required component references and setup some initial values.
    /// </summary>
    private void Awake()
    {
        // Firstly find all the required components.
        FindComponents();
        // This must run before Tiles is sized, because targetTileCount is only set here. It stays
        // 0 when no settings are saved.
        LoadMatchSettings(); // Only applicable after the components are found.

        // Next filter through and destroy tiles we don't need by looping through our target index.
        Tiles = new Tile[MatchSettings.GameSettingsSaved ? targetTileCount : tileObjects.Length];
        for (int i = 0; i < Tiles.Length; i++)
        {
            if (i >= tileObjects.Length) break;
            
            Tiles[i] = tileObjects[i].GetComponent<Tile>();
            Tiles[i].Index = i;
            
            // This counts only the tiles that were actually filled in, so it can be smaller than
            // Tiles.Length.
            TotalTileCount = i + 1;
        }

        // Online, the host counts itself as well as the connected clients.
        PlayerCount = MatchmakingSystem.IsOnline ? matchmakingSystem.ConnectedClients + 1 : MatchmakingSystem.MinimumGamePlayers;
        
        // Setup some initial values.
        whoseTurnIsIt = Cross;
        // The turn starts with Cross, so this is always Circle's index here.
        NextPlayersTurn = (whoseTurnIsIt.Index == Cross.Index) ? Circle.Index : Cross.Index;
        
        scoreToWinText.text += ScoreToWin.ToString();
        maximumTurnsText.text += MaximumTurns.ToString();
        
        OnlineMatch = MatchmakingSystem.IsOnline;
        MatchTime = 0.0f;

        // Assign additional values for online matches. Although this is set in the game lobby script, let's set it also if we reload straight into the match scene for moderated behaviour.
        if (MatchmakingSystem.IsHostClient) ChosenPlayer = Cross;
        else if (MatchmakingSystem.IsJoiningClient) ChosenPlayer = Circle;
        
        // Until timeline is more performant. Reduce to help with overlap of bugs.
        Time.timeScale = 1.3f;
        
        // This is not awaited, so Awake finishes straight away and the grid and side panel open
        // later, once loading is done or the wait runs out.
        PlaySpawnAnimationsAfterLoading();
    }
    // End of Awake.

    /// <summary>
    /// Setup some initial appearances and register event subscription callbacks.
    /// </summary>
    private void Start()
    {
        // Executed if a multiplayer match.
        if (MatchmakingSystem.IsOnline)
        {
            // The flag makes sure the disconnect handlers are subscribed only once.
            if (!registeredEventCallbacks)
            {
                if (matchmakingSystem)
                {
                    matchmakingSystem.SubscribeToDisconnect(EndMatch);
                }

                if (gameLobby)
                {
                    gameLobby.SubscribeToAnotherClientDisconnected(PlayerDisconnectedCallback);
                }

                registeredEventCallbacks = true;
            }
            
            // Disable restart button.
            sidePanelRestartButton.SetActive(false);
        }

        // A match cancelled while loading ends as soon as it starts.
        if (gameLobby && gameLobby.OnlineMatchCancelledDuringLoad)
        {
            EndMatch();
        }

        // The local call is used so that each peer refreshes its own tiles at start without
        // sending an RPC.
        UpdateTileStatesLocal();
        // Cross always moves first, so its timer starts here.
        Cross.ToggleTimer(true); // Run the timer.
    }
    // End of Start.

    /// <summary>
    /// Check for inputs to use power-ups or handle menu navigation.
    /// </summary>
    private void Update()
    {
        // Once the match...
        if (GameOver)
        {
            // Round has ended, send the outcome to other clients and toggle animations.
            if (MatchmakingSystem.IsHostClient && !endMatchRPCSent)
            {
                // This is sent once per match. endMatchRPCSent is cleared again in RestartGame.
                EndMatchClientRpc();
                gameOverMenu.MatchEndedRpc();
                endMatchRPCSent = true;
            }
        }
        else // Otherwise, execute while we're still fighting.
        {
            // This uses scaled time. With timeScale at 1.3, MatchTime grows by about 1.3 for each
            // real second.
            MatchTime += Time.deltaTime;
            HandlePowerUpWheelInput();
        }
    }
    // End of Update.

    // Helper Functions //

    /// <summary>
    /// Search for any required component references and store them in their respective variables for later use.
    /// </summary>
    private void FindComponents()
    {
        solutionsScript = GetComponent<Solutions>();
        // If a tagged object is missing, this throws and Awake stops before the tiles are set up.
        Cross = GameObject.FindGameObjectWithTag("Cross Player").GetComponent<Player>();
        Circle = GameObject.FindGameObjectWithTag("Circle Player").GetComponent<Player>();
        mutatorManager = GameObject.FindGameObjectWithTag("Mutator Manager").GetComponent<MutatorManager>();

        gameLobby = GameLobby.Singleton ?? FindAnyObjectByType<GameLobby>();
        
        cursorScript = GameObject.FindGameObjectWithTag("Cursor Helper Icon").GetComponent<CursorScript>();
        currentTurnNumber = GameObject.FindGameObjectWithTag("Current Turn Number").GetComponent<TextMeshProUGUI>();

        timeline = GameObject.FindGameObjectWithTag("Timeline").GetComponent<Timeline>();

        matchmakingSystem = FindFirstObjectByType<MatchmakingSystem>();
        tileCoordinatesText = GameObject.FindGameObjectWithTag("Tile Coordinates").GetComponent<TextMeshProUGUI>();
        loadingScreen = FindFirstObjectByType<LoadingScreen>();
        sidePanelAnimator = GameObject.FindGameObjectWithTag("Side Panel").GetComponent<Animator>();
        tileGridAnimator = GameObject.FindGameObjectWithTag("Tile Grid").GetComponent<Animator>();
        sidePanelMenuButtons = FindFirstObjectByType<SidePanelMenuButtons>();
        counterParent = GameObject.FindGameObjectWithTag("Counter Parent");
    }
    // End of FindComponents.

    /// <summary>
    /// Refers to and finds the match settings and uses them to update / set game values.
    /// </summary>
    private void LoadMatchSettings()
    {
        // Do in the event the game-settings are null (e.g. started match straight from checker scene), we will use the default values.
        if (!MatchSettings.GameSettingsSaved) return;

        // Grid Size.
        targetTileCount = MatchSettings.GameSettings[(int)Setting.SettingNames.GridSize].value;
        // Destroy is deferred to the end of the frame. The Tiles array built in Awake never
        // reaches these indices, so the destroyed objects are not referenced.
        for (int i = targetTileCount; i < tileObjects.Length; i++)
        {
            Destroy(tileObjects[i]); // Destroy excess tiles.
        }
        // rawValue picks the column count: 0 gives 16, 1 gives 18, 2 gives 20. Any other value
        // throws IndexOutOfRangeException.
        GameObject.FindGameObjectWithTag("Tile Grid").GetComponentInChildren<GridLayoutGroup>().constraintCount = new[] { 16, 18, 20 }[MatchSettings.GameSettings[(int)Setting.SettingNames.GridSize].rawValue];
        
        // Score-to-win amount.
        ScoreToWin = MatchSettings.GameSettings[(int)Setting.SettingNames.ScoreToWin].value;
        
        // Maximum number of turns.
        MaximumTurns = MatchSettings.GameSettings[(int)Setting.SettingNames.MaximumTurns].value;
    }
    // End of LoadMatchSettings.

    /// <summary>
    /// A callback method that checks the status of the match after a player disconnects.
    /// </summary>
    /// <param name="disconnectedPlayerNetworkID">The disconnecting client identifier of the player who left.</param>
    private void PlayerDisconnectedCallback(ulong disconnectedPlayerNetworkID)
    {
        // Close the match session and return both players to the main menu if the match has fell below the required players to continue.
        if (matchmakingSystem.ConnectedClients < matchmakingSystem.MinimumConnectedPlayers)
        {
            EndMatch();
        }
    }
    // End of PlayerDisconnectedCallback.

    /// <summary>
    /// Called when the Level has finished loading from the main menu.
    /// </summary>
    private async Task PlaySpawnAnimationsAfterLoading()
    {
        {
            int timesWaited = 0;

            await WaitForLoading();

            async Task WaitForLoading()
            {
                // Detect and wait until our loading screen finishes.
                if (loadingScreen && !loadingScreen.FinishedLoading)
                {
                    await Task.Delay(1000);
                    // Each pass waits one second and at most ten passes run. The animations
                    // therefore start after roughly ten seconds even if the loading screen never
                    // reports it has finished.
                    if (++timesWaited < 10) await WaitForLoading();
                }
            }
        }

        // Once our loading screen is disabled, run our animations.
        sidePanelAnimator.SetBool("Open", true);
        tileGridAnimator.SetBool("Open", true);
    }
    // End of PlaySpawnAnimationsAfterLoading.

    /// <summary>
    /// After a player has placed an item, this function is executed to end the turn and advance to the next player's turn.
    /// If the host has won, they will see the matches results and all other clients will be notified to do the same.
    /// </summary>
    private async void EndTurn()
    {
        // This guards against re-entry, since the method awaits and the host, the RPC and local
        // play can all call it.
        if (processingEndTurnEvent) return;

        processingEndTurnEvent = true;
        await solutionsScript.WaitForScoresToCalculate();
        
        if (GameOverThresholdReached())
        {
            // This delay happens only on the final move, before the results are shown.
            await solutionsScript.WaitForDelay();

            // A reset during the awaits above clears this flag in RestartGame. Checking it again
            // means a match that was reset during the delay is not ended afterwards.
            // StopAllCoroutines does not stop this async method, so this check is what guards it.
            if (processingEndTurnEvent)
            {
                EndMatch();
                processingEndTurnEvent = false;
            }
            
            return;
        }
        
        // The turn only advances when the match continues, so Turn keeps the number of the final
        // move.
        Turn++;
        currentTurnNumber.text = Turn.ToString();
        
        // Only one timer runs at a time. It is stopped for the outgoing player and started for the
        // incoming one.
        whoseTurnIsIt.ToggleTimer(false);
        whoseTurnIsIt = (whoseTurnIsIt == Cross) ? Circle : Cross;
        whoseTurnIsIt.ToggleTimer(true);
        // With two players, this is always the index of the player who is not currently moving.
        NextPlayersTurn = (whoseTurnIsIt.Index == Cross.Index) ? Circle.Index : Cross.Index;
        
        if (!MatchmakingSystem.IsOnline) // Executed if a local non-multiplayer match.
        {
            // In local play both players share one screen, so the incoming player starts with no
            // power-up selected and the wheel and cursor are refreshed.
            whoseTurnIsIt.SelectPowerUp(PowerUpMutator.PowerUpTypes.Unset);
            
            UpdateTileStatesLocal();
            powerUpWheel.RefreshPowerUpIcons();
            powerUpWheel.RefreshBackButton();

            cursorScript.ChangeHelperIcon(null);
        }
        
        // Invoke any events to run on end-turn.
        EndTurnEvent?.Invoke();
        processingEndTurnEvent = false;
    }
    // End of EndTurn.

    [ClientRpc] private void EndTurnClientRpc()
    {
        EndTurn();
    }
    // End of EndTurnClientRpc.

    /// <summary>
    /// Checks whether the game has reached a winning / draw threshold.
    /// </summary>
    /// <returns><c>True</c> if they've met an end-match threshold.</returns>
    private bool GameOverThresholdReached()
    {
        // Each threshold is inclusive. With the defaults, a score of 4 ends the match, as does the
        // end of turn 100, so at most 100 moves are made.
        return Cross.Score.Value >= ScoreToWin || Circle.Score.Value >= ScoreToWin || Turn >= MaximumTurns;
    }
    // End of GameOverThresholdReached.

    /// <summary>
    /// Notifies all players that the game is over and what the match results are.
    /// </summary>
    private async void EndMatch()
    {
        if (GameOver) return;

        // Setting GameOver here stops Update from counting match time or opening the power-up
        // wheel, and makes repeated calls return early.
        GameOver = true;
        MatchEndEvent?.Invoke();
        
        // Setup "outcome" displays for every tile with a counter.
        SpawnSpritesOverCounters();

        // If the player that wins or is involved closes, everything that is left will close immediately, we want to delay it to show the final moment before closing.
        if (MatchmakingSystem.IsJoiningClient) await Task.Delay(1000);
        
        // Setup visuals on screen such as who won and who lost in the match.
        string matchOutcome = GetMatchResults(out Color backgroundColour);
        gameOverMenu.DisplayMatchOutcome(matchOutcome, backgroundColour);
        
        // Clean up online matches if we're the host.
        if (MatchmakingSystem.IsOnline)
        {
            if (MatchmakingSystem.IsHostClient)
            {
                // Only the host despawns the networked counters and timeline events, before
                // returning to the menu.
                DespawnNetworkComponents<Counter>();
                DespawnNetworkComponents<TimelineEventGroup>();
                
                // Return to the main menu while enough clients are still connected to the match.
                if (matchmakingSystem.ConnectedClients >= matchmakingSystem.MinimumConnectedPlayers)
                {
                    await matchmakingSystem.LoadMainMenu(false, LoadSceneMode.Additive, false);
                }
            }
        }
        // The rest of the functions are initially called through a chain RPCs and isn't exclusively called every time an end game scenario occurs.
    }
    // End of EndMatch.

    [ClientRpc] private void EndMatchClientRpc()
    {
        // The host already ran EndMatch, which is what set GameOver and triggered this RPC, so
        // only the other peers run it here.
        if (!MatchmakingSystem.IsHostClient) EndMatch();
    }
    // End of EndMatchClientRpc.

    /// <summary>
    /// Determines who won and the associated background colour to show in relation to who is the winner. Used at the end of the match.
    /// </summary>
    /// <param name="backgroundColour">The colour for the background based on which player wins.</param>
    /// <returns>The string name of the player who has won or if its a draw.</returns>
    private string GetMatchResults(out Color backgroundColour)
    {
        backgroundColour = Color.white;
        
        // Equal scores give "Draw" and the background stays white.
        if (Cross.Score.Value > Circle.Score.Value)
        {
            backgroundColour = Cross.CounterColour;
            return Cross.Name;
        }
        else if (Circle.Score.Value > Cross.Score.Value)
        {
            backgroundColour = Circle.CounterColour;
            return Circle.Name;
        }
        else if (Cross.Score.Value == Circle.Score.Value)
        {
            return "Draw";
        }

        return "";
    }
    // End of GetMatchResults.

    /// <summary>
    /// Reset all tiles, player scores and power-ups, and counters. Effectively resetting the match back in to it's initial settings and starting values.
    /// </summary>
    private void RestartGame()
    {
        GameOver = false;
        
        whoseTurnIsIt = Cross;
        Turn = 1;
        currentTurnNumber.text = Turn.ToString();
        MatchTime = 0.0f;
        
        processingEndTurnEvent = false;
        endMatchRPCSent = false;

        timeline.InitialiseTimeline(false);
        powerUpWheel.RefreshBackButton();
        
        // Counters are destroyed and their shared static state cleared before the solutions are
        // reset, so the new round starts with an empty board.
        Counter.DestroyAllCounters();
        Counter.ResetStaticVariables();
        StopAllCoroutines();
        solutionsScript.MatchResetCallback();
        
        gameOverMenu.Close();
        
        UpdateTileStates();
        GameResetEvent?.Invoke();
    }
    // End of RestartGame.

    [ServerRpc(RequireOwnership = false)] private void ResetGameServerRpc()
    {
        // The server relays the request as a ClientRpc, so the host and every client run
        // RestartGame.
        ResetGameClientRpc();
    }
    // End of ResetGameServerRpc.

    [ClientRpc] private void ResetGameClientRpc()
    {
        RestartGame();
    }
    // End of ResetGameClientRpc.

    /// <summary>
    /// Handles opening and closing the power-up wheel, allowing selection of either a power-up to use (left-mouse) or help-provoke options (right-mouse).
    /// </summary>
    private void HandlePowerUpWheelInput()
    {
        // If the player presses right-mouse, we spawn the power-up wheel.
        if (Input.GetMouseButtonDown(1))
        {
            // Pressing the right button opens the wheel at the pointer, and releasing it applies
            // the chosen option.
            powerUpWheel.gameObject.SetActive(true);
            powerUpWheel.gameObject.transform.position = Input.mousePosition;
        }
        
        // If the player releases right-mouse whilst the selection wheel is open, we call the selection wheel's option execution and then disable it.
        if (Input.GetMouseButtonUp(1))
        {
            powerUpWheel.SelectOption();
            powerUpWheel.gameObject.SetActive(false);
            // The tiles are refreshed locally, because selecting a power-up only changes this
            // peer's view.
            UpdateTileStatesLocal();
        }
    }
    // End of HandlePowerUpWheelInput.

    /// <summary>
    /// Checks whether a counter may be placed on the given tile, which requires the tile below it to either not exist or to hold a counter that isn't a power-up.
    /// </summary>
    /// <param name="tileIndex">The tile the counter would be placed on.</param>
    /// <returns><c>True</c> if a counter can be placed on the tile.</returns>
    private bool VerifyCounterPlacement(int tileIndex)
    {
        // The Down tile is null on the bottom row, so counters can always be placed there. Above
        // that, the tile below must hold a counter that is not a power-up, so an empty tile below
        // blocks placement.
        var tileBelow = Tiles[tileIndex].Down.tile;
        return tileBelow == null || (tileBelow.AssignedCounter && tileBelow.AssignedCounter.CounterType != Counter.CounterTypes.PowerUp);
    }
    // End of VerifyCounterPlacement.

    /// <summary>
    /// Gives the current player the power-up resting on the given tile, if there is one, and removes it from the grid.
    /// </summary>
    /// <param name="powerUpTileIndex">The tile that may hold a power-up.</param>
    private void CollectPowerUp(int powerUpTileIndex)
    {
        var assignedCounter = Tiles[powerUpTileIndex].AssignedCounter;
        if (!assignedCounter) return;

        // A collected power-up frees its tile at once: Destroy waits for the end of the frame, and the tiles are refreshed before then.
        if (assignedCounter.CompareTag("BridgeGap"))
        {
            whoseTurnIsIt.Collect(mutatorManager.BridgeGapPowerUp);
            Destroy(assignedCounter.gameObject);
            Tiles[powerUpTileIndex].UnassignCounter(assignedCounter);
        }
        else if (assignedCounter.CompareTag("Bomb"))
        {
            whoseTurnIsIt.Collect(mutatorManager.BombPowerUp);
            Destroy(assignedCounter.gameObject);
            Tiles[powerUpTileIndex].UnassignCounter(assignedCounter);
        }
        else if (assignedCounter.CompareTag("Fling"))
        {
            whoseTurnIsIt.Collect(mutatorManager.FlingPowerUp);
            Destroy(assignedCounter.gameObject);
            Tiles[powerUpTileIndex].UnassignCounter(assignedCounter);
        }
    }
    // End of CollectPowerUp.

    /// <summary>
    /// Notify tiles as to which of their states they should be in for counter placement / power-up usage.
    /// </summary>
    private void UpdateTileStatesLocal()
    {
        // If a power-up is selected then we notify tiles to check if the power-up can be used on them, disabling those which don't qualify.
        if (ThisPlayer.SelectedPowerUp != null)
        {
            ThisPlayer.SelectedPowerUp.ToggleTiles();
            return;
        }
        
        // Otherwise, enforce interactivity of tiles back to their base property for counter placement.
        foreach (var tile in Tiles)
        {
            // Entries can be null when the grid is larger than the number of tile objects.
            if (!tile) continue;
            tile.UpdateInteractableState();
        }
    }
    // End of UpdateTileStatesLocal.

    [ClientRpc] private void UpdateTileStatesClientRpc()
    {
        UpdateTileStatesLocal();
    }
    // End of UpdateTileStatesClientRpc.

    private void SpawnSpritesOverCounters()
    {
        GameObject spawnedGameObject = null;

        foreach (Tile tile in Tiles)
        {
            //Ignore tiles with the reference HasCounters as false: Needed in case game restarts before the clone counter is spawned
            if (tile == null || tile.GetComponent<Button>().interactable) {
                continue;
            }
            spawnedGameObject = Instantiate(counterMimic, tile.transform.position + Counter.CounterOffset, Quaternion.identity, counterParent.transform);
            spawnedGameObject.GetComponent<SpriteRenderer>().sprite = tile.PreviousCountersSprite;
            spawnedGameObject.GetComponent<SpriteRenderer>().color = Color.grey;
        }
    }
    // End of SpawnSpritesOverCounters.

    /// <summary>
    /// Despawns all network-spawned components of a given type <c>T</c>.
    /// </summary>
    /// <typeparam name="T">A component type in which the network component belongs to (NetworkObject).</typeparam>
    private void DespawnNetworkComponents<T>() where T : Component
    {
        if (!MatchmakingSystem.IsOnline || !MatchmakingSystem.IsHostClient) return;
        
        // Inactive objects are included so that hidden networked objects are despawned as well.
        T[] networkComponents = FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        NetworkObject networkObject = null;

        foreach (T networkComponent in networkComponents)
        {
            networkObject = networkComponent.GetComponent<NetworkObject>();

            // Objects not registered with a running network manager are skipped, because they
            // cannot be despawned.
            if (networkObject == null || networkObject.NetworkManager == null || networkObject.NetworkManager.SpawnManager == null) continue;
            networkObject.Despawn();
        }
    }
    // End of DespawnNetworkComponents.

    /// <summary>
    /// Used to find the first index which is free in a 2D jagged array, if not found, return the length to allow the array to increase in size.
    /// </summary>
    private int GetFirstFreeIndex(object[] array)
    {
        // Iterate through each elements stored within the array to determine if it's free or not.
        for (int i = 0; i < array.Length; i++)
        {
            // If the element at index is free, we return it.
            if (array[i] == null)
            {
                return i;
            }
        }
        
        // At this point, all elements are occupied and it's time for the array to grow in size.
        return array.Length;
    }
    // End of GetFirstFreeIndex.

    /// <summary>
    /// Increases the size of the array by reassigning the current array to a temporary array, copying it back over with a length twice as big.
    /// </summary>
    private void DoubleArrayLength(ref object[] array)
    {
        var temp = array;
        array = new object[array.Length * 2];
        temp.CopyTo(array, 0);
    }
    // End of DoubleArrayLength.
}
// End of Game Manager Script.
