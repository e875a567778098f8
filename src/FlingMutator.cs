using UnityEngine;
using Unity.Netcode;

/// <summary>
/// Enables the flinging of a counter away from the cursor.
/// </summary>
public class FlingMutator : PowerUpMutator
{
    /// <summary>
    /// Used to determine which counter was Flung. Needed for setting tiles back to empty on the tile that counter was flung from.
    /// </summary>
    public Counter CounterBeingFlung { get; private set; } = null;

    /// <summary>
    /// Determines how much force to add to the fling.
    /// </summary>
    private float flingForce = 0;

    /// <summary>
    /// Used to calculate the strength of the fling.
    /// </summary>
    [SerializeField, Tooltip("Number of times to multiply the fling force. Default value is 20.")]
    private int flingForceMultiplier = 20;

    /// <summary>
    /// Determines which direction to fling a counter.
    /// </summary>
    private Vector2 flingDirection = Vector2.zero;

    /// <summary>
    /// Resets the mutator back to its default state and removes the power up from both players.
    /// If playing online, this should only be called by the host if they're currently active.
    /// </summary>
    public override void ResetMutator()
    {
        // Joining clients leave the reset to the host, whose counter clearing and power-up removal
        // reach both players.
        if (MatchmakingSystem.IsJoiningClient) return;

        CounterBeingFlung = null;
        gameManager.Cross.RemovePowerUp(powerUpType);
        gameManager.Circle.RemovePowerUp(powerUpType);

        ClearCounters();
    }

    /// <summary>
    /// Determines if the pressed tile holds a counter whose gravity strength is not greater than the gravity mutator's strength.
    /// </summary>
    /// <param name="pressedTile">The tile to place a counter in.</param>
    /// <returns>A bool indicating if this tile has an existing counter with a gravity strength no greater than the gravity mutator's, false otherwise.</returns>
    public override bool IsPlacementValid(Tile pressedTile)
    {
        // GravityStrengths compares Weak (0) and Strong (1) by order, so under Strong gravity
        // counters of either strength can be flung, while under Weak only Weak ones can.
        if (pressedTile.AssignedCounter && pressedTile.AssignedCounter.GravityStrength <= mutatorManager.GravityMutator.GravityStrength)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Override of TileGrid.OnTilePressedCallback.
    /// Flings the counter on the pressed tile if the power up is enabled and the placement is valid.
    /// </summary>
    /// <param name="pressedTile">The index of the pressed tile stored in an array.</param>
    /// <param name="placePlayerIdentityCounter">Whether or not to place the player's counter on the tile.</param>
    /// <returns>A boolean that determines if the power up is enabled and was used.</returns>
    public override bool Use(int pressedTile, ref bool placePlayerIdentityCounter)
    {
        // Cleared before any check, so a press handled by this power up never also places the
        // player's own counter, even when the fling is rejected.
        placePlayerIdentityCounter = false;

        if (IsEnabled && IsPlacementValid(gameManager.Tiles[pressedTile]))
        {
            HandleFling(pressedTile);
            PowerUpUsed(pressedTile);
            // Runs the same bookkeeping on the joining client; the host has already run it through
            // PowerUpUsed.
            PowerUpUsedJoiningClientRpc(pressedTile);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Toggles the appropriate tiles if this player can fling.
    /// </summary>
    public override void ToggleTiles()
    {
        // Only players holding this power up get their tiles toggled for flinging.
        if (!gameManager.ThisPlayer.CanFling) return;

        base.ToggleTiles();
    }

    /// <summary>
    /// Spawns counters.
    /// If playing online, this should only be called by the host if they're currently active.
    /// </summary>
    public override void GenerateCounters()
    {
        if (!IsEnabled || MatchmakingSystem.IsJoiningClient) return;

        // The base call runs before the search so the chosen tile is picked from the board as it
        // stands after it.
        base.GenerateCounters();

        // get a random index
        int tileIndex = Random.Range(0, gameManager.Tiles.Length);

        // make sure it's not already occupied
        while (gameManager.Tiles[tileIndex].AssignedCounter)
        {
            // Retries until a free tile turns up, so this never ends on a fully occupied grid.
            tileIndex = Random.Range(0, gameManager.Tiles.Length);
        }

        // spawn new counter (spawns it there)
        Counter.Spawn(powerUpPrefab, tileIndex, Quaternion.identity);
    }

    /// <summary>
    /// Assigns the correct values for the direction and force to fling a counter.
    /// </summary>
    /// <param name="pressedTile">The tile index of the spawned fling counter.</param>
    public void GetFlingVariables(int pressedTile)
    {
        Vector2 counterWorldPos = gameManager.Tiles[pressedTile].transform.position;
        Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Points from the cursor to the counter, so the counter moves away from the cursor. If the
        // cursor is exactly over the tile, the direction and force are both zero.
        flingDirection = (counterWorldPos - mousePos).normalized;
        // The force grows with cursor distance, for example 1.5 world units times the default
        // multiplier of 20 gives 30.
        flingForce = Vector2.Distance(counterWorldPos, mousePos) * flingForceMultiplier;
    }

    #region Call from Events

    /// <summary>
    /// Stops flinging a counter by clearing the reference to the counter being flung.
    /// </summary>
    public void StopFlinging() => CounterBeingFlung = null;

    #endregion

    #region Methods

    #region Unity methods

    /// <summary>
    /// Initializes required fields.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Initializes required fields as well as any other initialization that must be done before this script executes.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // Looked up again after base.Awake has already assigned it, so both lookups must find the
        // same tagged object.
        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
    }

    protected override void Update()
    {
        base.Update();
    }
    #endregion

    /// <summary>
    /// Enables this mutator.
    /// </summary>
    protected override bool Enable()
    {
        if (!base.Enable()) return false; // already enabled or game is over

        crossPowerUpIcon.gameObject.SetActive(true);
        circlePowerUpIcon.gameObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// Disables this mutator.
    /// </summary>
    protected override bool Disable()
    {
        if (!base.Disable()) return false; // already disabled or game is over

        crossPowerUpIcon.gameObject.SetActive(false);
        circlePowerUpIcon.gameObject.SetActive(false);

        RemovePowerUpFromPlayers(powerUpType);
        ClearCounters();

        return true;
    }

    /// <summary>
    /// Toggles the IsEnabled state for this mutator.
    /// </summary>
    protected override void ToggleActiveState()
    {
        base.ToggleActiveState();
    }

    /// <summary>
    /// Determines how to handle flinging a counter, checking for the correct variables and if it's a client's turn or not.
    /// </summary>
    /// <param name="pressedTile">The tile index of the spawned fling counter.</param>
    private void HandleFling(int pressedTile)
    {
        // if local client is host and if the player whose turn it is, is the not the host
        if (MatchmakingSystem.IsHostClient && gameManager.WhoseTurnIsIt != gameManager.ChosenPlayer)
        {
            // The turn player is on the joining client, so only that machine can read its own
            // cursor position for the fling.
            FlingNonHostClientRpc(pressedTile);
        }
        else
        {
            // Local play, or the host on its own turn, where the cursor read here belongs to the
            // turn player.
            GetFlingVariables(pressedTile);

            Fling(pressedTile, flingForce, flingDirection);
        }
    }

    /// <summary>
    /// Flings a counter.
    /// </summary>
    /// <param name="pressedTile">The tile index of the spawned fling counter.</param>
    /// <param name="flingForce">The force to fling the counter.</param>
    /// <param name="flingDirection">The direction to fling the counter.</param>
    private void Fling(int pressedTile, float flingForce, Vector2 flingDirection)
    {
        // get the counter on the pressed tile
        CounterBeingFlung = gameManager.Tiles[pressedTile].AssignedCounter;

        // enable default movement for the fling counter
        CounterBeingFlung.EnableMovement();

        // get the rigidbody of the fling counter
        Rigidbody2D flingRB = CounterBeingFlung.GetComponent<Rigidbody2D>();

        // make sure the rigidbody simulates gravity
        flingRB.gravityScale = 1f;

        // fling the counter
        flingRB.AddForce(flingDirection * flingForce * flingRB.mass, ForceMode2D.Impulse);

        // Zeroed afterwards because FlingNonHostClientRpc treats zero force and direction as "not
        // yet read".
        this.flingForce = 0;
        this.flingDirection = Vector2.zero;
    }

    #region RPCs
    [ServerRpc(RequireOwnership = false)]
    private void SendVariablesAndFlingServerRpc(int pressedTile, float flingForce, Vector2 flingDirection)
    {
        // The arguments come from a client, so the index and the counter on that tile are checked
        // before use.
        if (pressedTile < 0 || pressedTile >= gameManager.Tiles.Length || !gameManager.Tiles[pressedTile].AssignedCounter) return;

        // NaN or infinite values would otherwise pass straight into the rigidbody impulse.
        if (!IsFiniteValue(flingForce) || !IsFiniteValue(flingDirection.x) || !IsFiniteValue(flingDirection.y)) return;

        // Normalized again because the direction arrives from the client and may not have unit
        // length.
        Fling(pressedTile, flingForce, flingDirection.normalized);
    }

    private static bool IsFiniteValue(float value)
    {
        return !float.IsNaN(value) && !float.IsInfinity(value);
    }

    [ClientRpc]
    private void FlingNonHostClientRpc(int pressedTile)
    {
        // This RPC also reaches the host, which only sent it and must not fling here.
        if (MatchmakingSystem.IsHostClient)
        {
            return;
        }

        // only read the fling variables if they haven't been set yet
        if (flingForce == 0 && flingDirection == Vector2.zero)
        {
            GetFlingVariables(pressedTile);
        }

        // The fling itself runs on the server from the values this client read.
        SendVariablesAndFlingServerRpc(pressedTile, flingForce, flingDirection);

        flingForce = 0;
        flingDirection = Vector2.zero;
    }
    #endregion

    #endregion
}
