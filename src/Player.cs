using UnityEngine; 
using Unity.Netcode; 
using TMPro; 
using Unity.Services.Lobbies.Models; 
using UnityEngine.Events;

public partial class Player : NetworkBehaviour {
    #region // Constants

    private const string scoreStreakLabel = "Score Streak: +";
    private const string blockStreakLabel = "Block Streak: +";

    #endregion

    #region // Properties & Fields

    #region // Read-only
    //The player's alias when referring to them
    public string Name
    {
        get => playerName;
        private set { }
    }
    //The player's unique numerical identifier
    public int Index
    {
        get => index;
        private set { }
    }
    //The type of counter associated with this player
    public GameObject Counter
    {
        get => counter;
        private set { }
    }
    //An image that represents the player's counter type
    public Sprite Sprite
    {
        get => sprite;
        private set { }
    }
    //The cursor that's associated with the player's counter type
    public Texture2D CursorTexture
    {
        get => cursorTexture;
        private set { }
    }
    //The colour of this player's counters
    public Color CounterColour 
    { 
        get => counterColour; 
        private set => counterColour = value; 
    }

    /// <summary>
    /// Only the host or a local game writes these; a joining client only reads them and reacts
    /// through OnValueChanged.
    /// </summary>
    public NetworkVariable<int> Score { get; private set; } = new NetworkVariable<int>();
    public NetworkVariable<int> ScoreStreak { get; private set; } = new NetworkVariable<int>();
    public NetworkVariable<int> BlockStreak { get; private set; } = new NetworkVariable<int>();
    /// <summary>
    /// Shared by every player, so only one player at a time can hold a score streak; the other
    /// player's streak is zeroed when the holder changes.
    /// </summary>
    public static Player LastScorer { get; private set; } = null;
    public static Player LastBlocker { get; private set; } = null;

    //Combines the player's power-ups with a recording of the power-up they want to use next turn
    public PowerUpMutator[] CollectedPowerUps 
    { 
        get => collectedPowerUps;
        private set { }
    }
    public PowerUpMutator SelectedPowerUp
    {
        // Index into collectedPowerUps by enum value, so each power-up type's value must lie in
        // 0..2 for the three-slot array; Unset maps to null.
        get => selectedPowerUp == PowerUpMutator.PowerUpTypes.Unset ? null : collectedPowerUps[(int)selectedPowerUp];
        // Setting null stores Unset; otherwise only the type is kept, not the instance passed in.
        private set => selectedPowerUp = (value == null) ? PowerUpMutator.PowerUpTypes.Unset : value.PowerUpType;
    }
    //Whether the player can use the bridge gap power-up this turn
    public bool CanBridge
    {
        get => canBridge.Value;
        private set => canBridge.Value = value;
    }
    //Whether the player can use the bomb power-up this turn
    public bool CanBomb
    {
        get => canBomb.Value;
        private set => canBomb.Value = value;
    }
    //Whether the player can use the fling power-up this turn
    public bool CanFling
    {
        get => canFling.Value;
        private set => canFling.Value = value;
    }

    #endregion

    #region // Events

    public UnityEvent<int, int, bool> PowerUpStateChanged { get; private set; } = new UnityEvent<int, int, bool>();

    #endregion

    #region // Statistics

    public float TimePlaying { get; private set; } = 0f;
    public float AverageTimePerTurn { get; private set; } = 0f;
    public int LongestScoringLine { get; private set; } = 0;
    public int MostPointsInATurn { get; private set; } = 0;
    public int HighestScoreStreak { get; private set; } = 0;
    public int HighestBlockStreak { get; private set; } = 0;
    public int PowerUpsUsed { get; private set; } = 0;

    #endregion

    //All of these values can be set in Unity's inspector interface
    #region // Inspector-set fields

    //The player's alias when referring to them
    [SerializeField, Tooltip("The player's alias when referring to them.")] private string playerName = "";
    //The player's unique numerical identifier
    [SerializeField, Tooltip("The player's unique numerical identifier.")] private int index = 0;
    //The type of counter associated with this player
    [SerializeField, Tooltip("The type of counter associated with this player.")] private GameObject counter = null;
    //An image that represents the player's counter type
    [SerializeField, Tooltip("An image that represents the player's counter type.")] private Sprite sprite = null;
    //The cursor that's associated with the player's counter type
    [SerializeField, Tooltip("The cursor that's associated with the player's counter type.")] private Texture2D cursorTexture = null;
    //The colour of this player's counters
    [SerializeField, Tooltip("The colour of this player's counters.")] private Color counterColour = Color.red;

    #endregion

    private bool isTakingTurn = false;
    private float timeTakenThisTurn = 0f;
    private int pointsScoredThisTurn = 0;
    private TextMeshProUGUI scoreText = null;
    [SerializeField, Tooltip("The text element that displays this player's current scoring streak.")] private TextMeshProUGUI scoreStreakText = null;
    [SerializeField, Tooltip("The text element that displays this player's current scoring streak.")] private TextMeshProUGUI blockStreakText = null;

    private AudioSource audioSource = null;
    [SerializeField, Tooltip("The sound to play when a scoring line is created.")] private AudioClip scoringLineCreated = null;
    [SerializeField] private float scoringLineCreatedVolume = 0.92f;
    [SerializeField, Tooltip("The sound to play when a scoring line is created.")] private AudioClip scoringLineBlocked = null;
    [SerializeField] private float scoringLineBlockedVolume = 0.72f;

    //Reference to what power-up was selected last by the player
    private PowerUpMutator.PowerUpTypes selectedPowerUp = PowerUpMutator.PowerUpTypes.Unset;
    //List of the three power-ups (of types) the Player can use on their next turn
    private PowerUpMutator[] collectedPowerUps = new PowerUpMutator[(int)PowerUpMutator.PowerUpTypes.Count];
    private MutatorManager mutatorManager = null;

    #region // Netcode-synced variables

    //Whether the player can use the bridge gap power-up this turn
    private NetworkVariable<bool> canBridge = new NetworkVariable<bool>();
    //Whether the player can use the bomb power-up this turn
    private NetworkVariable<bool> canBomb = new NetworkVariable<bool>();
    //Whether the player can use the fling power-up this turn
    private NetworkVariable<bool> canFling = new NetworkVariable<bool>();

    #endregion

    //Easy access to useful game objects and components
    private GameManager gameManager = null;
    private CursorScript cursorScript = null;
    //The object that displays the game-over menu
    [SerializeField, Tooltip("The game-object that displays the game-over menu.")] private GameOverMenu gameOverMenu = null;

    #endregion

    #region // Methods

    #region // Unity

    #region // Netcode

    public override void OnNetworkSpawn() {
        base.OnNetworkSpawn();
        // Online, the network variables may only be touched once the object is spawned, so setup
        // runs here rather than in Awake.
        InitialiseNetworkVariables();
    }

    #endregion

    private void Awake() {
        // A local game never spawns over the network, so OnNetworkSpawn never runs and setup must
        // happen here instead.
        if (!MatchmakingSystem.IsOnline) { InitialiseNetworkVariables(); }
        audioSource = GetComponent<AudioSource>();
    }

    private void Start() {
        FindComponents();

        gameManager.EndTurnEvent.AddListener(TurnEndedCallback);
        gameManager.MatchEndEvent.AddListener(MatchEndedCallback);
        gameManager.GameResetEvent.AddListener(GameResetCallback);

        // Each power-up listens for (player index, power-up type, new state); an Unset type with
        // false means all power-ups were removed.
        PowerUpStateChanged.AddListener(mutatorManager.BridgeGapPowerUp.PowerUpStateChanged);
        PowerUpStateChanged.AddListener(mutatorManager.BombPowerUp.PowerUpStateChanged);
        PowerUpStateChanged.AddListener(mutatorManager.FlingPowerUp.PowerUpStateChanged);
    }

    private void Update() {
        UpdateTimeSpentPlaying();
    }

    #endregion

    private void FindComponents() {
        //Find the important objects that this script needs to talk to
        scoreText = GameObject.FindGameObjectWithTag(playerName + " Score").GetComponent<TextMeshProUGUI>();
        cursorScript = GameObject.FindGameObjectWithTag("Cursor Helper Icon").GetComponent<CursorScript>();
        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
        mutatorManager = GameObject.FindGameObjectWithTag("Mutator Manager").GetComponent<MutatorManager>();
        //gameOverMenu is set in Unity's inspector interface
    }

    private void InitialiseNetworkVariables() {
        //If this player is a client
        if (MatchmakingSystem.IsJoiningClient) {
            //Update the score text when the network variables change value
            Score.OnValueChanged += ScoreChanged;
            ScoreStreak.OnValueChanged += ScoreStreakChanged;
            BlockStreak.OnValueChanged += BlockStreakChanged;
        }
        //If this player is a host or server
        else {
            Score.Value = 0;
            ScoreStreak.Value = 0;
            BlockStreak.Value = 0;
            canBridge.Value = false;
            canBomb.Value = false;
            canFling.Value = false;
        }
    }

    //Gives the specified power-up to the player
    public void Collect(PowerUpMutator powerUp) {
        //If there's no power-up to collect, don't continue
        if (powerUp == null) { return; }
        // The type's enum value picks the slot, so collecting a second power-up of one type
        // replaces the first.
        collectedPowerUps[(int)powerUp.PowerUpType] = powerUp;
        //Update network variable
        SetPowerUpBool(powerUp.PowerUpType, true);
        //If a host, update the client
        if (MatchmakingSystem.IsHostClient) { CollectJoiningClientRpc(powerUp.PowerUpType); }
    }
    //Gets whether a power-up was collected at the specified index
    public bool HasPowerUp(int powerUpIndex) {
        return (collectedPowerUps[powerUpIndex] == null) ? false : true;
    }
    //Call when the player selects a power-up
    public void SelectPowerUp(PowerUpMutator.PowerUpTypes powerUpToSelect) {
        //If the power-up type is 'unset' OR the power-up isn't collected
        if (powerUpToSelect == PowerUpMutator.PowerUpTypes.Unset || collectedPowerUps[(int)powerUpToSelect] == null) {
            selectedPowerUp = PowerUpMutator.PowerUpTypes.Unset;
        }
        //If the power-up can be selected
        else { selectedPowerUp = powerUpToSelect; }
    }
    //Tries to use the selected power-up (if the player has one), then returns whether it was used or not
    //If wasUsed == true, the power-up and all its effects will apply this turn
    public bool UsePowerUp(int pressedTile, ref bool placeCunterAfterUse) {
        //If the player has no power-up selected or the power-up isn't collected, don't use anything, return false
        if (SelectedPowerUp == null || collectedPowerUps[(int)selectedPowerUp] == null) { return false; }
        //If the power-up is available for use, use it, return true
        bool wasUsed = collectedPowerUps[(int)selectedPowerUp].Use(pressedTile, ref placeCunterAfterUse);
        if (!wasUsed) { return false; }
        //Increment data tracker
        ++PowerUpsUsed;
        //Update network variable
        SetPowerUpBool(selectedPowerUp, false);
        //Remove the power-up from the known list
        RemovePowerUp(selectedPowerUp);
        //Remove the now-unused power-up from all now-invalid moves
        gameManager.UpdateTileStates();
        //Change the cursor so it no longer shows the help icon
        cursorScript.ChangeHelperIcon(null);
        return wasUsed;
    }
    //Removes the specified power-up from the player (if collected) (or ALL power-ups if no param specified)
    public void RemovePowerUp(PowerUpMutator.PowerUpTypes powerUpToRemove) {
        //If a host, update the client
        if (MatchmakingSystem.IsHostClient) { RemovePowerUpJoiningClientRpc(powerUpToRemove); }
        //If all should be removed, remove them
        if (powerUpToRemove == PowerUpMutator.PowerUpTypes.Unset) {
            //Remove power-ups
            collectedPowerUps = new PowerUpMutator[(int)PowerUpMutator.PowerUpTypes.Count];
            //Remove power-up selection
            selectedPowerUp = PowerUpMutator.PowerUpTypes.Unset;
            //Remove the cursor's helper icon
            cursorScript.ChangeHelperIcon(null);
            //Set power-up states if a joining player updates the host they potentially has a power-up, do NOT remove it
            if (!MatchmakingSystem.IsJoiningClient) {
                canBridge.Value = false;
                canBomb.Value = false;
                canFling.Value = false;
            }
            //Let listeners know their states have changed (remove power-ups)
            PowerUpStateChanged?.Invoke(index, (int)powerUpToRemove, false);
        }
        //Else, remove only the specified power-up
        else {
            //If the selected power-up is invalid or it isn't currently collected, don't try to unset it's display icon nor remove it
            if ((int)powerUpToRemove >= collectedPowerUps.Length || collectedPowerUps[(int)powerUpToRemove] == null) { return; }
            //Remove the power-up state IF a joining player didn't update the host they still have the power-up
            //If joining player ends something that is needed locally (and needed for other player's who have connected to the joiner...)
            //...visual indicators will be displayed when they shouldn't be
            //This is because the joining player gets desynced, and thinks "only I have power-up" and ignores host/other joining players
            if (!MatchmakingSystem.IsJoiningClient) { SetPowerUpBool(powerUpToRemove, false); }
            //If the removed power-up is the one currently being used, unset the selection
            if (powerUpToRemove == selectedPowerUp) {
                selectedPowerUp = PowerUpMutator.PowerUpTypes.Unset;
                cursorScript.ChangeHelperIcon(null);
            }
            collectedPowerUps[(int)powerUpToRemove] = null;
        }
    }
    //Updates score in response to points being scored
    public void ScorePoints(int scoringMoveType, int pointsScored) {
        //If this player is a joining client, do NOT let the local reference of the score change
        //All changes must reflect on host system & later be replicated as needed - thus, the host statement below
        if (MatchmakingSystem.IsJoiningClient) { return; }
        int scoreBefore = Score.Value;

        //Increment the score accordingly
        switch (scoringMoveType) {
            //If the player made a scoring line, increment their score accordingly
            case (int)Solutions.ScoreTypes.ScoringLine: {
                    // The current streak counts as a bonus before it is incremented, for example a
                    // 4-counter line with streak 2 scores 6 and the streak becomes 3.
                    Score.Value += pointsScored + ScoreStreak.Value;

                    //Update data tracker
                    if (pointsScored > LongestScoringLine) { LongestScoringLine = pointsScored; }
                    //Increment score streak
                    SetScoreStreak(scoringMoveType);
                    //Play scoring line audio
                    PlayScoringLineSoundGlobal(scoringMoveType, scoringLineCreated, scoringLineCreatedVolume);
                    break;
                }
            //If the player blocked a scoring line, increment their score accordingly
            case (int)Solutions.ScoreTypes.BlockedLine: {
                    // A block scores 1 plus the current block streak, for example 1 + 2 = 3
                    // points.
                    Score.Value += 1 + BlockStreak.Value;
                    //Increment block streak
                    SetScoreStreak(scoringMoveType);
                    //Play scoring line audio
                    PlayScoringLineSoundGlobal(scoringMoveType, scoringLineBlocked, scoringLineBlockedVolume);
                    break;
                }
            //If the player completed a board, increment their score accordingly
            case (int)Solutions.ScoreTypes.AdditionalPoints: { Score.Value += pointsScored; break; }
            //If the player arrived home, increment their score and count last scorer as this player, ending the previous holder's streak
            default: {
                    if (LastScorer && LastScorer != this) {
                        LastScorer.ScoreStreak.Value = 0;
                        LastScorer.scoreStreakText.text = scoreStreakLabel + LastScorer.ScoreStreak.Value;
                    }
                    LastScorer = this; Score.Value += pointsScored; break;
                }
        }

        // The turn's total is what this scoring added to the score, streak bonus included.
        pointsScoredThisTurn += Score.Value - scoreBefore;
        //Update data tracker
        if (pointsScoredThisTurn > MostPointsInATurn) { MostPointsInATurn = pointsScoredThisTurn; }
        RefreshScoreText();
    }
    //Starts or stops the timer for time spent playing
    public void ToggleTimer(bool enabled) {
        //If the timer was disabled, add its value to the total
        if (!enabled) {
            // Turn time is added to the total only when the timer is switched off.
            TimePlaying += timeTakenThisTurn;
            timeTakenThisTurn = 0f;
        }
        isTakingTurn = enabled;
    }

    private void SetPowerUpBool(PowerUpMutator.PowerUpTypes powerUpType, bool newValue) {
        //If the player is a joining client, don't let local view be the official version
        if (MatchmakingSystem.IsJoiningClient) { return; }

        //If trying to set to a type that can't exist, don't try to change
        switch (powerUpType) {
            // Unset or any unknown type changes no flag, but listeners are still told of the new
            // state.
            case PowerUpMutator.PowerUpTypes.BridgeGapMutator: { canBridge.Value = newValue; break; }
            case PowerUpMutator.PowerUpTypes.BombMutator: { canBomb.Value = newValue; break; }
            case PowerUpMutator.PowerUpTypes.FlingMutator: { canFling.Value = newValue; break; }
            default: break;
        }

        //Let listeners know their states have changed (remove singular)
        PowerUpStateChanged?.Invoke(index, (int)powerUpType, newValue);
    }

    private void SetScoreStreak(int scoringMoveType) {
        switch(scoringMoveType) {
            //Score streak
            case (int)Solutions.ScoreTypes.ScoringLine: {
                    //If the last scorer has no value, set this player to the last scorer
                    if (!LastScorer) { LastScorer = this; }
                    //If this player isn't the last scorer to gain score...
                    if (LastScorer != this) {
                        //...reset their streak
                        LastScorer.ScoreStreak.Value = 0;
                        LastScorer.scoreStreakText.text = scoreStreakLabel + LastScorer.ScoreStreak.Value;
                    }
                    //Set last scorer as this player
                    LastScorer = this;
                    //Increment this player's score streak
                    ++ScoreStreak.Value;
                    //Update highest score
                    if (HighestScoreStreak < ScoreStreak.Value) { HighestScoreStreak = ScoreStreak.Value; }
                    //Update your score streak text
                    scoreStreakText.text = scoreStreakLabel + ScoreStreak.Value;
                    break;
                }
            //Block streak
            case (int)Solutions.ScoreTypes.BlockedLine: {
                    //If the last blocker has no value, set this player to the last blocker
                    if (!LastBlocker) { LastBlocker = this; }
                    //If this player isn't the last blocker to gain score...
                    if (LastBlocker != this) {
                        //...reset their streak
                        LastBlocker.BlockStreak.Value = 0;
                        LastBlocker.blockStreakText.text = blockStreakLabel + LastBlocker.BlockStreak.Value;
                    }
                    //Set last blocker as this player
                    LastBlocker = this;
                    //Increment this player's block streak
                    ++BlockStreak.Value;
                    //Update highest score
                    if (HighestBlockStreak < BlockStreak.Value) { HighestBlockStreak = BlockStreak.Value; }
                    //Update your block streak text
                    blockStreakText.text = blockStreakLabel + BlockStreak.Value;
                    break;
                }
            default: break;
        }
    }

    #region // Game events

    private void ScoreChanged(int oldScore, int newScore) {
        gameOverMenu.UpdateMatchStatistic((int)GameOverMenu.MatchStatistic.StatisticType.Score);
        RefreshScoreText(); 
    }
    private void ScoreStreakChanged(int oldStreak, int newStreak) {
        //Update highest score
        if (HighestScoreStreak < ScoreStreak.Value) {
            HighestScoreStreak = ScoreStreak.Value;
            gameOverMenu.UpdateMatchStatistic((int)GameOverMenu.MatchStatistic.StatisticType.HighestScoreStreak);
        }
        //Update your score streak text
        scoreStreakText.text = scoreStreakLabel + newStreak;
    }
    private void BlockStreakChanged(int oldStreak, int newStreak) {
        //Update highest score
        if (HighestBlockStreak < BlockStreak.Value) {
            HighestBlockStreak = BlockStreak.Value;
            gameOverMenu.UpdateMatchStatistic((int)GameOverMenu.MatchStatistic.StatisticType.HighestBlockStreak);
        }
        //Update your block streak text
        blockStreakText.text = blockStreakLabel + newStreak;
    }
    private void RefreshScoreText() { scoreText.text = Score.Value.ToString(); }
    private void RefreshScoreStreakTexts() {
        scoreStreakText.text = scoreStreakLabel + ScoreStreak.Value;
        blockStreakText.text = blockStreakLabel + BlockStreak.Value;
    }
    private void UpdateTimeSpentPlaying() {
        //If the player is a joining client or isn't taking a turn, don't bother checking
        if (MatchmakingSystem.IsJoiningClient || !isTakingTurn) { return; }
        timeTakenThisTurn += Time.deltaTime;
    }
    //Resets the score to the starting value
    private void ResetScore() {
        //Reset ALL data trackers (even if you're a joining client as no other player's statistics matter to this client)
        LongestScoringLine = 0;
        pointsScoredThisTurn = 0;
        MostPointsInATurn = 0;
        HighestScoreStreak = 0;
        HighestBlockStreak = 0;
        LastScorer = null;
        LastBlocker = null;

        //If this player is a joining client, don't let local view be the official version
        if (MatchmakingSystem.IsJoiningClient) { return; }
        Score.Value = 0;
        ScoreStreak.Value = 0;
        BlockStreak.Value = 0;
        RefreshScoreText();
        RefreshScoreStreakTexts();
    }
    private void RestartTimer() {
        //If this player is a joining client, don't let local view be the official version
        if (MatchmakingSystem.IsJoiningClient) { return; }

        TimePlaying = 0f;
        timeTakenThisTurn = 0f;
        AverageTimePerTurn = 0f;
        isTakingTurn = false;
    }

    //Turn events
    //Called when the turn ends
    private void TurnEndedCallback() { pointsScoredThisTurn = 0; }

    //Match events
    //Called when the game ends
    private void MatchEndedCallback() {
        //The turn that ends the match counts its time too
        ToggleTimer(false);
        //Calculate data tracker
        AverageTimePerTurn = TimePlaying / (gameManager.Turn * 0.5f);
    }

    //Game events
    //Called when the game is reset
    private void GameResetCallback() {
        ResetScore();
        RestartTimer();
        PowerUpsUsed = 0;
        // The player whose turn it is after a reset restarts timing at once, since no turn-start
        // event will do it.
        if (gameManager.WhoseTurnIsIt == this) { ToggleTimer(true); }
    }

    private void PlayScoringLineSoundLocal(AudioClip scoringLineSound, float volume) {
        audioSource.clip = scoringLineSound;
        // The stored clip volume is scaled by the SFX setting, for example 0.92 × 0.5 gives 0.46.
        volume *= GameSettingsMenu.SFXVolume;
        audioSource.volume = volume;
        audioSource.Play();
    }
    private void PlayScoringLineSoundGlobal(int scoringMoveType, AudioClip scoringLineSound, float volume) {
        //If the game is local, play the sound
        if (!MatchmakingSystem.IsOnline) { PlayScoringLineSoundLocal(scoringLineSound, volume); }
        //Else, if this session is the host session, update all clients
        else if (MatchmakingSystem.IsHostClient) { PlayScoringLineSoundClientRpc(scoringMoveType, volume); }
    }
    //Runs separately on each client
    #region // Client RPCs

    [ClientRpc]
    private void PlayScoringLineSoundClientRpc(int scoringLineTypeScored, float volume) {
        AudioClip audioToUse = null;
        switch(scoringLineTypeScored) {
            case (int)Solutions.ScoreTypes.ScoringLine: audioToUse = scoringLineCreated; break;
            case (int)Solutions.ScoreTypes.BlockedLine: audioToUse = scoringLineBlocked; break;
            default: audioToUse = scoringLineCreated; break;
        }
        PlayScoringLineSoundLocal(audioToUse, volume);
    }

    #endregion
    #endregion
    #endregion
}
