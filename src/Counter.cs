/*
 * Models a game piece that sits on a board tile and can fall under gravity, slide down one tile at
 * the end of a turn, squash a lighter piece below it, or be pulled along by tethers, keeping host
 * and clients in step. The host or offline game runs all the rules: trigger callbacks assign the
 * piece to tiles, Update checks each frame whether it should start moving or lock back into a
 * tile, and every tile change, movement switch or squash effect is sent to other clients by a
 * ClientRpc that only non-host clients act on. Joining clients run no rules of their own and
 * instead react to the networked active, scoring and movement values. A static registry of all
 * live pieces backs the shared "any piece moving" flag, and the game manager, mutator manager and
 * piece parent object are found once and shared as well.
 */
using static BridgeGapMutator;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.Events;

public class Counter : NetworkBehaviour, ITether
{
    public enum CounterTypes { Player, Obstacle, PowerUp, Count }

    public enum MovementType { Stationary, MovingDynamic, LerpingKinematic }

    public string Name
    {
        get
        {
            return counterName;
        }
        protected set
        {
            counterName = value;
        }
    }

    public NetworkVariable<bool> IsActive { get; protected set; } = new NetworkVariable<bool>(false);

    public NetworkVariable<bool> IsScoring { get; protected set; } = new NetworkVariable<bool>(false);

    public bool IsMoving { get; protected set; } = false;

    /// <summary>
    /// A speed of at most 0.01 counts as at rest. For example, a velocity of (0.006, 0.008) has
    /// magnitude 0.01 and reads as zero.
    /// </summary>
    public bool VelocityIsZero
    {
        get
        {
            return Rigidbody2D.velocity.magnitude <= 0.01f;
        }
        protected set { }
    }

    /// <summary>
    /// Shared across all pieces. It is set to true whenever a piece starts moving or takes a lerp
    /// step, and is recomputed from the registry whenever a piece locks, stops or is destroyed.
    /// </summary>
    public static bool AreAnyCountersMoving { get; protected set; } = false;
    /// <summary>
    /// The offset from its tile at which a spawned or locked counter sits.
    /// </summary>
    public static Vector3 CounterOffset { get; private set; } = Vector3.back;
    public bool IsTethered { get; set; } = false;
    public bool HeldInPlaceByTethers { get; set; } = false;
    public List<ITether.Tether> Tethers { get; set; } = new List<ITether.Tether>();
    public List<SpringJoint2D> TetherJoints { get; set; } = new List<SpringJoint2D>();
    public LineRenderer LineRenderer { get; set; } = null;
    public Rigidbody2D Rigidbody2D { get; private set; }
    public CounterTypes CounterType
    {
        get
        {
            return counterType;
        }
        protected set
        {
            counterType = value;
        }
    }
    public Tile ParentTile
    {
        get
        {
            return parentTile;
        }
        protected set
        {
            parentTile = value;
        }
    }
    public Tile MostRecentParentTile
    {
        get
        {
            return mostRecentParentTile;
        }
        protected set
        {
            mostRecentParentTile = value;
        }
    }
    public Player Owner
    {
        // Caches the Player found by the tag in ownerName, so the tag search only runs until a
        // match has been stored.
        get
        {
            // If a class for the player has been assigned, return it
            if (ownerClass)
            {
                return ownerClass;
            }
            // Otherwise, if there's an empty string for the player name, return as null
            else if (string.IsNullOrEmpty(ownerName))
            {
                return null;
            }
            // If we didn't find the class, do a deeper search and store the result in the class variable
            else
            {
                // If nothing carries the tag, null is cached, and the search runs again on the
                // next read.
                GameObject playerObject = GameObject.FindGameObjectWithTag(ownerName);
                Player player = playerObject?.GetComponent<Player>();
                return ownerClass = player;
            }
        }
        private set
        {
            ownerName = value.Name;
        }
    }
    public GravityMutator.GravityStrengths GravityStrength
    {
        get
        {
            return gravityStrength;
        }
        protected set
        {
            gravityStrength = value;
        }
    }
    public Material TetherMaterial
    {
        get
        {
            return tetherLineMaterial;
        }
        set { }
    }

    [SerializeField, Tooltip("A unique alias for referring to the counter.")]
    protected string counterName = "";
    [SerializeField]
    protected Sprite unhighlightedCounter = null;
    [SerializeField]
    protected Sprite highlightedCounter = null;
    [SerializeField]
    protected CounterTypes counterType = CounterTypes.Player;
    [SerializeField, Tooltip("The weight of the counter while it's stationary."), Range(0.01f, 10f)]
    private float kinematicMass = 1f;
    /// <summary>
    /// Worked out in Awake as half of kinematicMass and used while the body is dynamic.
    /// </summary>
    private float dynamicMass = 1f;
    /// <summary>
    /// Host-written movement state. Joining clients apply each change through ChangeMovementType,
    /// so local physics follows the host.
    /// </summary>
    protected NetworkVariable<MovementType> movementState = new NetworkVariable<MovementType>(MovementType.Stationary);
    protected Tile parentTile = null;
    protected Tile mostRecentParentTile = null;
    /// <summary>
    /// Tile held just before the latest reassignment, and the first choice when ResetLerpVariables
    /// picks a tile to check.
    /// </summary>
    protected Tile previousParentTile = null;
    [SerializeField, Tooltip("The player that the counter belongs to, leave empty if nobody owns it. This should match the player's tag.")]
    protected string ownerName = null;
    [SerializeField, Tooltip("The sound to play as the counter is spawned.")]
    protected AudioClip spawnSound = null;
    [SerializeField, Tooltip("The sound to play the counter is squashed.")]
    protected AudioClip squashSound = null;
    protected AudioSource audioSource = null;
    protected TrailRenderer trailRenderer = null;
    [SerializeField, Tooltip("The visual effect that plays when a counter is squashed.")]
    protected GameObject squashVFX = null;
    protected MutatorManager mutatorManager = null;
    protected Solutions solutionsScript = null;
    [SerializeField]
    protected GravityMutator.GravityStrengths gravityStrength = GravityMutator.GravityStrengths.Strong;
    protected ITether tetherInterface = null;
    [SerializeField, Tooltip("A material that will be used to add texture to the counter's tether line.")]
    protected Material tetherLineMaterial = null;
    /// <summary>
    /// Registry of every live piece. Awake adds to it and OnDestroy removes from it, and it is used
    /// by HaveAllCountersStoppedMoving and DestroyAllCounters.
    /// </summary>
    protected static List<Counter> allCounters = new List<Counter>();
    protected static GameManager gameManager = null;
    protected static GameObject counterParent = null;
    protected bool isLerping = false;
    [SerializeField, Tooltip("The rate at which the counter will move relative to the timescale."), Range(0f, 3f)]
    protected float lerpSpeed = 2f;
    protected Vector3 startingLerpPosition = Vector3.zero;
    protected Vector3 targetLerpPosition = Vector3.zero;
    protected float lerpTotal = 0f;
    /// <summary>
    /// lerpTotal is the interpolation fraction: 0 is the start position and 1 is the target.
    /// </summary>
    protected const float maximumLerpTotal = 1f;
    protected const float minimumLerpTotal = 0f;
    protected Coroutine lerpToPoisitionCoroutine = null;
    private Player ownerClass = null;

    /// <summary>
    /// Cleans up shared state so no tile, tether or turn listener keeps referring to a destroyed
    /// piece.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        if (gameManager) gameManager.EndTurnEvent.RemoveListener(MoveDown);
        // IsMoving is cleared before the recount so the dying piece, which is still in the
        // registry at this point, does not keep the shared flag true.
        IsMoving = false;
        AreAnyCountersMoving = !HaveAllCountersStoppedMoving();
        // The tile is only unassigned if it still points here, because DestroyAllCounters may
        // already have freed it.
        if (parentTile && parentTile.AssignedCounter == this)
        {
            parentTile.UnassignCounter(this);
            parentTile = null;
        }
        if (IsTethered && tetherInterface != null)
        {
            tetherInterface.UntetherAllCounters();
        }
        if (allCounters.Contains(this))
        {
            allCounters.Remove(this);
        }
        StopAllCoroutines();
    }

    /// <summary>
    /// Offline play never reaches this path for setup, because Awake sets the initial values when
    /// not online.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        // Joining clients listen for value changes, the host sets the base values
        if (MatchmakingSystem.IsJoiningClient)
        {
            IsActive.OnValueChanged += IsActiveChanged;
            IsScoring.OnValueChanged += IsScoringChanged;
            movementState.OnValueChanged += ChangeMovementType;
        }
        else
        {
            InitialiseNetworkVariables();
        }
    }

    // Spawn method for creating counters at runtime
    public static Counter Spawn(GameObject counterToSpawn, int tileIndex, Quaternion rotation)
    {
        // Find game manager if it hasn't been instantiated yet
        if (!gameManager)
        {
            GameObject gameManagerObject = GameObject.FindGameObjectWithTag("Game Manager");
            gameManager = gameManagerObject ? gameManagerObject.GetComponent<GameManager>() : null;
        }
        // Return if we don't have a game manager instance, the counter we want to spawn is null, or the tile index is invalid
        if (gameManager == null || counterToSpawn.GetComponent<Counter>() == null || tileIndex < 0 || tileIndex >= gameManager.Tiles.Length)
        {
            return null;
        }
        // Assign counter to tile and instantiate
        Vector3 spawnLocation = gameManager.Tiles[tileIndex].transform.position + Counter.CounterOffset;
        Counter counter = Instantiate(counterToSpawn, spawnLocation, rotation).GetComponent<Counter>();
        // The network object has to be spawned before AssignToTile, because AssignToTile sends a
        // ClientRpc from this object when running as host.
        if (MatchmakingSystem.IsHostClient)
        {
            counter.GetComponent<NetworkObject>().Spawn(false);
        }
        counter.AssignToTile(tileIndex);
        // counterParent is already set here, since Instantiate runs Awake and so FindComponents
        // before returning.
        counter.Reparent(counterParent.transform);
        gameManager.UpdateTileStates();
        return counter;
    }

    /// <summary>
    /// Pieces are named over the network by the index of the tile they sit on, and each receiver
    /// resolves them through its own tile array.
    /// </summary>
    [ClientRpc]
    public void CreateTetherClientRpc(int connectedCountersTileIndex)
    {
        tetherInterface.CreateTether(gameManager.Tiles[connectedCountersTileIndex].AssignedCounter);
    }
    [ClientRpc]
    public void AddLineRendererComponentClientRpc(int originCountersIndex, int connectedCountersIndex)
    {
        tetherInterface.AddLineRendererComponent(gameManager.Tiles[originCountersIndex].AssignedCounter, gameManager.Tiles[connectedCountersIndex].AssignedCounter);
    }

    // Used for restarting the scene
    public static void ResetStaticVariables()
    {
        AreAnyCountersMoving = false;
    }

    // Toggle if a counter can be possessed or hovered over
    public void ToggleActiveState(bool isActive)
    {
        IsActive.Value = isActive;
        ChangeColour(isActive);
    }
    // Iterates over all counters and deactivates the player's "Cross" and "Circle" counters
    public static void DeactivateAllPlayerCounters()
    {
        // Searches the scene instead of the registry and picks pieces by their Cross or Circle
        // tag, not by CounterType.
        Counter[] playerCounters = Object.FindObjectsByType<Counter>(FindObjectsSortMode.InstanceID);
        foreach (var counter in playerCounters)
        {
            if (counter.CompareTag("Cross") || counter.CompareTag("Circle"))
            {
                counter.ToggleActiveState(false);
            }
        }
    }
    // Destroys every counter in the scene
    public static void DestroyAllCounters()
    {
        // Looping over the registry while destroying is possible because Destroy defers OnDestroy,
        // which is where each piece leaves the list.
        foreach (Counter counter in allCounters)
        {
            // Freed at once: Destroy waits for the end of the frame, and the tiles are refreshed before then.
            if (counter.parentTile) counter.parentTile.UnassignCounter(counter);
            Destroy(counter.gameObject);
        }
    }

    // "IsScoring" property becomes true for a counter if the counter is being used as part of the solution path
    public void Scoring(bool isScoring)
    {
        // Only the host or offline game writes the value. Clients pick up the change through
        // IsScoringChanged, which swaps the sprite.
        if (!MatchmakingSystem.IsJoiningClient) IsScoring.Value = isScoring;
    }

    [ClientRpc]
    protected void AssignToTileNonHostClientRpc(int tileIndex, int movementState)
    {
        // The host already ran AssignToTile itself before sending this RPC, so it skips the call
        // to avoid assigning twice.
        if (!MatchmakingSystem.IsHostClient)
        {
            switch (movementState)
            {
                case (int)MovementType.Stationary:
                    IsMoving = false;
                    break;
                case (int)MovementType.LerpingKinematic:
                    IsMoving = true;
                    break;
                case (int)MovementType.MovingDynamic:
                    IsMoving = true;
                    break;
            }
            AssignToTile(tileIndex);
        }
    }

    [ClientRpc]
    protected void UnassignFromTileNonHostClientRpc()
    {
        if (!MatchmakingSystem.IsHostClient)
        {
            UnassignFromTile();
        }
    }

    // Logic for when a counter assigns itself to a new tile object
    public void AssignToTile(int tileIndex)
    {
        if (MatchmakingSystem.IsHostClient)
        {
            AssignToTileNonHostClientRpc(tileIndex, (int)movementState.Value);
        }
        // Unnassign counter from previous tile
        if (parentTile)
        {
            previousParentTile = parentTile;
            parentTile.UnassignCounter(this);
        }
        // Assign counter to new parent tile
        parentTile = gameManager.Tiles[tileIndex];
        // mostRecentParentTile survives UnassignFromTile, so LockCounterIntoTile and the rest
        // checks can still find a tile while the piece is between cells.
        mostRecentParentTile = parentTile;
        parentTile.AssignCounter(this);
    }
    // Called when a counter becomes unassigned from its parent tile
    public void UnassignFromTile()
    {
        if (MatchmakingSystem.IsHostClient)
        {
            UnassignFromTileNonHostClientRpc();
        }
        // Needs a current parentTile. OnTriggerExit2D only calls this for the piece's own tile.
        parentTile.UnassignCounter(this);
        parentTile = null;
    }

    // Change sprite of counter
    public void HighlightCounter(bool highlighted)
    {
        if (highlighted)
        {
            GetComponent<SpriteRenderer>().sprite = highlightedCounter;
        }
        else
        {
            GetComponent<SpriteRenderer>().sprite = unhighlightedCounter;
        }
        // Update tile sprite when changing sprite
        if (parentTile)
        {
            // Lets the tile refresh its own visuals to match the new sprite.
            parentTile.CountersSpriteChanged();
        }
    }

    [ClientRpc]
    protected void EnableMovementNonHostClientRpc()
    {
        if (!MatchmakingSystem.IsHostClient)
        {
            EnableMovement();
        }
    }

    // Enables dynamic movement on a counter's rigidbody component
    public void EnableMovement()
    {
        // Sends the call on to clients first, then switches this piece to a dynamic body with its
        // trail on and marks it, and the shared flag, as moving.
        if (MatchmakingSystem.IsHostClient)
        {
            EnableMovementNonHostClientRpc();
        }
        // If the counter doesn't have a rigidbody component, return from this method
        if (!Rigidbody2D)
        {
            return;
        }
        // Change movement type to dynamic
        ChangeMovementType(movementState.Value, MovementType.MovingDynamic);
        IsMoving = true;
        AreAnyCountersMoving = true;
        trailRenderer.emitting = true;
    }
    /// <summary>
    /// Used both for local switches and as the OnValueChanged handler for movementState on joining
    /// clients. There, the networked value is never written, so only physics and trail settings
    /// change.
    /// </summary>
    protected void ChangeMovementType(MovementType oldMovementType, MovementType newMovementType)
    {
        switch (newMovementType)
        {
            case MovementType.Stationary:
                EnableKinematicMovement();
                trailRenderer.emitting = false;
                break;
            case MovementType.MovingDynamic:
                EnableDynamicMovement();
                trailRenderer.emitting = true;
                break;
            // EnableKinematicMovement clears IsMoving and, on the host, sets the state to
            // Stationary, so both are overwritten right after it. Keep this order, or a lerping
            // counter reads as stopped.
            case MovementType.LerpingKinematic:
                EnableKinematicMovement();
                IsMoving = true;
                if (MatchmakingSystem.IsJoiningClient == false)
                {
                    movementState.Value = MovementType.LerpingKinematic;
                }
                trailRenderer.emitting = true;
                break;
            default:
                break;
        }
    }

    // Iterates through callback methods based on the counter's movements status
    public void HandleMovementEvents()
    {
        HandleMovementEvents(movementState.Value);
    }
    // Starts the logic for checking if the counter should move down
    public void MoveDown()
    {
        // Return if the counter is moving, isn't a powerup, or doesn't have an empty tile below its parent tile
        if (IsMoving || counterType != CounterTypes.PowerUp || parentTile == null || parentTile.Down.tile == null || parentTile.Down.tile.AssignedCounter != null)
        {
            return;
        }
        ResetLerpVariables();
        startingLerpPosition = transform.position;
        // The target keeps the piece's own z, so only x and y are interpolated.
        targetLerpPosition = new Vector3(parentTile.Down.tile.transform.position.x, parentTile.Down.tile.transform.position.y, transform.position.z);
        isLerping = true;
        ChangeMovementType(movementState.Value, MovementType.LerpingKinematic);
        trailRenderer.emitting = true;
        // The coroutine moves the piece. Once it stops, HandleMovementEvents sees the
        // LerpingKinematic state and locks the piece in as soon as IsStationary holds.
        lerpToPoisitionCoroutine = StartCoroutine(LerpToNewPosition());
    }
    private IEnumerator LerpToNewPosition()
    {
        // Each step adds deltaTime times lerpSpeed. With a 0.02 step and lerpSpeed 2, lerpTotal
        // grows by 0.04 per step and reaches 1 after 25 steps.
        while (isLerping && Rigidbody2D)
        {
            yield return new WaitForFixedUpdate();

            // If gravity is turned on mid-slide, the lerp is dropped and the piece is set back to
            // Stationary, so the next Update can start a normal gravity fall through ShouldFall.
            if (mutatorManager && mutatorManager.GravityMutator.IsEnabled)
            {
                if (!MatchmakingSystem.IsJoiningClient)
                {
                    ChangeMovementType(movementState.Value, MovementType.Stationary);
                    AreAnyCountersMoving = !HaveAllCountersStoppedMoving();
                }
                break;
            }

            lerpTotal += Time.deltaTime * lerpSpeed;
            Rigidbody2D.MovePosition(Vector2.Lerp(startingLerpPosition, targetLerpPosition, lerpTotal));
            IsMoving = true;
            AreAnyCountersMoving = true;
            if (lerpTotal >= maximumLerpTotal)
            {
                break;
            }
        }
        ResetLerpVariables();
    }

    // If the object's velocity is approximately 0 and it isn't being held in place by any tethers, return true, in which case the counter should start falling
    public virtual bool ShouldFall(bool onlyFallToGravity)
    {
        if (!IsMoving && (!IsTethered || onlyFallToGravity) && UseGravity() && parentTile && parentTile.Down.tile && !parentTile.Down.tile.AssignedCounter)
        {
            return true;
        }
        else if (!onlyFallToGravity && tetherInterface != null && tetherInterface.ShouldFall())
        {
            return true;
        }
        else if (ShouldSquahCounterBelow())
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// A piece squashes the one below only if gravity applies to it, the one below is not a player
    /// piece and is not moving, and its kinematicMass is strictly greater. For example, 2 beats 1,
    /// but 1 against 1 does not.
    /// </summary>
    public bool ShouldSquahCounterBelow()
    {
        if (UseGravity() && parentTile && parentTile.Down.tile && parentTile.Down.tile.AssignedCounter && parentTile.Down.tile.AssignedCounter.CounterType != CounterTypes.Player && !parentTile.Down.tile.AssignedCounter.IsMoving && kinematicMass > parentTile.Down.tile.AssignedCounter.kinematicMass)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Gravity applies only while the gravity mutator is on and this piece's GravityStrength is no
    /// greater than the mutator's current strength in enum order, so stronger settings make it pull
    /// more pieces.
    /// </summary>
    public bool UseGravity()
    {
        if (mutatorManager && mutatorManager.GravityMutator.IsEnabled && gravityStrength <= mutatorManager.GravityMutator.GravityStrength)
        {
            return true;
        }
        return false;
    }

    // Called when counter needs to stop moving and lock into a tile
    public void LockCounterIntoTile()
    {
        // The order matters. The piece is made kinematic and Stationary first, then reassigned,
        // snapped to the tile, and then scores and tile states are refreshed from its final
        // position.
        ChangeMovementType(movementState.Value, MovementType.Stationary);
        AreAnyCountersMoving = !HaveAllCountersStoppedMoving();
        // Falls back to mostRecentParentTile when the piece left its cell during the move. It
        // relies on that tile having been set at least once.
        AssignToTile(parentTile != null ? parentTile.Index : mostRecentParentTile.Index);
        SetPosition(parentTile.transform.position + CounterOffset);
        solutionsScript.CalculateScores(parentTile, true);
        // Checks if the counter was being flung, and then stops its flinging
        if (mutatorManager.FlingPowerUp.CounterBeingFlung == this)
        {
            mutatorManager.FlingPowerUp.StopFlinging();
        }
        solutionsScript.CheckUncheckedCounters();
        gameManager.UpdateTileStates();
    }

    // Set position of the counter's transform and rigidbody component
    public void SetPosition(Vector3 newPosition)
    {
        // Both are set so the physics body and the transform agree on the new spot.
        transform.position = newPosition;
        Rigidbody2D.position = transform.position;
    }

    // Reparent gameobject in the scene and synchronize network component over network if in multiplayer session
    public void Reparent(Transform newParent)
    {
        // Offline, the network object and network transform are switched off, so the piece moves
        // and reparents purely locally.
        if (MatchmakingSystem.IsOnline == false)
        {
            GetComponent<NetworkObject>().SynchronizeTransform = false;
            GetComponent<NetworkObject>().SceneMigrationSynchronization = false;
            GetComponent<NetworkObject>().SpawnWithObservers = false;
            GetComponent<NetworkObject>().AutoObjectParentSync = false;
            GetComponent<NetworkObject>().enabled = false;
            GetComponent<NetworkTransform>().enabled = false;
        }
        transform.parent = newParent;
    }

    public void PlaySpawnSound()
    {
        audioSource.clip = spawnSound;
        audioSource.volume = GameSettingsMenu.SFXVolume;
        audioSource.Play();
    }

    protected virtual void Awake()
    {
        // Own components must be fetched before shared objects are found and network values are
        // set, since later steps use the rigidbody and the game manager.
        GetComponents();
        FindComponents();

        // Dynamic mass will always be half the intended mass
        dynamicMass = 0.5f * kinematicMass;

        // Add itself to list of all counters
        if (!allCounters.Contains(this))
        {
            allCounters.Add(this);
        }
        // Only run for single player instance
        if (!MatchmakingSystem.IsOnline)
        {
            // Online, the host sets these in OnNetworkSpawn instead.
            InitialiseNetworkVariables();
        }
        DisableRedundantComponents();
    }
    /// <summary>
    /// The listener is removed again in OnDestroy.
    /// </summary>
    protected virtual void Start()
    {
        // Assign "MoveDown" to endTurnEvent listener
        gameManager.EndTurnEvent.AddListener(MoveDown);
    }
    protected virtual void Update()
    {
        // Tethers are redrawn every frame on every machine, while the movement rules below only
        // run on the host or offline.
        tetherInterface.DrawTethers();
        HandleMovementEvents(movementState.Value);
    }

    /// <summary>
    /// Only the host or offline game reacts to triggers. A piece claims a Cell tile when it enters
    /// one that has no piece.
    /// </summary>
    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (MatchmakingSystem.IsJoiningClient)
        {
            return;
        }
        Tile tile = other.GetComponent<Tile>();
        if (!tile)
        {
            return;
        }
        if (other.CompareTag("Cell") && tile.AssignedCounter == null)
        {
            AssignToTile(tile.Index);
        }
    }
    protected virtual void OnTriggerExit2D(Collider2D other)
    {
        if (MatchmakingSystem.IsJoiningClient)
        {
            return;
        }
        Tile tile = other.GetComponent<Tile>();
        // A static body is ignored here, so a locked piece does not lose its tile on a stray exit.
        // It only lets go of the tile it is actually assigned to.
        if (!tile || Rigidbody2D.bodyType == RigidbodyType2D.Static)
        {
            return;
        }
        if (other.CompareTag("Cell") && tile == parentTile)
        {
            UnassignFromTile();
        }
    }

    // Get all components from child class
    protected virtual void GetComponents()
    {
        Rigidbody2D = GetComponent<Rigidbody2D>();
        audioSource = GetComponent<AudioSource>();
        trailRenderer = GetComponentInChildren<TrailRenderer>();
        // The piece acts as its own ITether, so tetherInterface reaches the ITether members of
        // this same object.
        tetherInterface = GetComponent<ITether>();
    }
    // Find all components outside of child class
    protected virtual void FindComponents()
    {
        if (!gameManager)
        {
            GameObject gameManagerObject = GameObject.FindGameObjectWithTag("Game Manager");
            gameManager = gameManagerObject ? gameManagerObject.GetComponent<GameManager>() : null;
        }
        if (gameManager)
        {
            solutionsScript = gameManager.GetComponent<Solutions>();
        }
        if (!mutatorManager)
        {
            GameObject mutatorManagerObject = GameObject.FindGameObjectWithTag("Mutator Manager");
            mutatorManager = mutatorManagerObject ? mutatorManagerObject.GetComponent<MutatorManager>() : null;
        }
        if (!counterParent)
        {
            counterParent = GameObject.FindGameObjectWithTag("Counter Parent");
        }
    }

    // Set base values for network variables
    protected virtual void InitialiseNetworkVariables()
    {
        if (MatchmakingSystem.IsJoiningClient)
        {
            return;
        }
        IsActive.Value = true;
        IsScoring.Value = false;
        movementState.Value = MovementType.Stationary;
    }
    protected virtual void DisableRedundantComponents()
    {
        if (MatchmakingSystem.IsJoiningClient)
        {
            // Disable collider as it isn't synced to clients
            GetComponent<Collider2D>().enabled = false;
        }
    }

    // Check if the counter has come to rest
    protected virtual bool IsStationary()
    {
        if (IsStationaryGravityEnabled() || IsStationaryGravityDisabled())
        {
            return true;
        }
        return false;
    }
    protected bool HaveAllCountersStoppedMoving()
    {
        foreach (Counter counter in allCounters)
        {
            if (counter.IsMoving)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Audio and VFX play before Destroy, because PlaySquashVFX skips the effect once the tile
    /// below has no piece.
    /// </summary>
    protected void SquashCounterBelow()
    {
        if (parentTile == null || parentTile.Down.tile == null || parentTile.Down.tile.AssignedCounter == null)
        {
            return;
        }
        PlaySquashAudio();
        PlaySquashVFX(parentTile.Down.tile.Index);
        Destroy(parentTile.Down.tile.AssignedCounter.gameObject);
    }

    // Iterate through callback methods based on counter's move state
    private void HandleMovementEvents(MovementType currentMovementState)
    {
        if (MatchmakingSystem.IsJoiningClient)
        {
            return;
        }
        switch (currentMovementState)
        {
            case MovementType.Stationary:
                if (ShouldFall(false))
                {
                    EnableMovement();
                }
                break;
            case MovementType.MovingDynamic:
                if (ShouldSquahCounterBelow())
                {
                    SquashCounterBelow();
                }
                if (IsStationary())
                {
                    LockCounterIntoTile();
                }
                break;
            case MovementType.LerpingKinematic:
                if (IsStationary())
                {
                    LockCounterIntoTile();
                }
                break;
        }
    }

    private bool IsStationaryGravityEnabled()
    {
        // With gravity on, a moving piece is at rest once its speed is near zero and one of these
        // holds: nothing lies below its latest tile, the piece below is Stationary, it is 0.01 or
        // more away from that tile, or it is tethered.
        bool awayFromParentTile = Vector2.Distance(Rigidbody2D.position, mostRecentParentTile.transform.position) >= 0.01f;
        if (IsMoving && mutatorManager && mutatorManager.GravityMutator.IsEnabled && VelocityIsZero && ((!(mostRecentParentTile && mostRecentParentTile.Down.tile) || (mostRecentParentTile.Down.tile.AssignedCounter && mostRecentParentTile.Down.tile.AssignedCounter.movementState.Value == MovementType.Stationary)) || awayFromParentTile || IsTethered))
        {
            return true;
        }
        return false;
    }
    private bool IsStationaryGravityDisabled()
    {
        // With gravity off, a piece is at rest once its speed is near zero and no slide is in
        // progress. That is why a finished lerp clears isLerping before it can lock in.
        if (IsMoving && mutatorManager && !mutatorManager.GravityMutator.IsEnabled && VelocityIsZero && !isLerping)
        {
            return true;
        }
        return false;
    }

    // Toggle colour of sprite between active and inactive
    private void ChangeColour(bool active)
    {
        if (active)
        {
            GetComponent<SpriteRenderer>().color = Color.white;
        }
        else
        {
            GetComponent<SpriteRenderer>().color = Color.grey;
        }
    }
    private void IsActiveChanged(bool oldValue, bool newValue)
    {
        ChangeColour(newValue);
    }
    private void IsScoringChanged(bool oldValue, bool newValue)
    {
        HighlightCounter(newValue);
    }

    /// <summary>
    /// Clears the slide state and stops the slide coroutine if one is still held.
    /// </summary>
    private void ResetLerpVariables()
    {
        isLerping = false;
        lerpTotal = 0;
        startingLerpPosition = Vector3.zero;
        targetLerpPosition = Vector3.zero;
        if (lerpToPoisitionCoroutine != null)
        {
            StopCoroutine(lerpToPoisitionCoroutine);
            lerpToPoisitionCoroutine = null;
        }
        // previousParentTile is checked first, and mostRecentParentTile is the fallback when there
        // is no earlier tile.
        Tile tileToCheck = previousParentTile ?? mostRecentParentTile;
        if (tileToCheck != null)
        {
            transform.position.Set(tileToCheck.transform.position.x, tileToCheck.transform.position.y, transform.position.z);
        }
    }
    /// <summary>
    /// A kinematic body with no gravity, collisions with tethered partners turned on, and mass set
    /// to kinematicMass. On the host or offline it also writes Stationary.
    /// </summary>
    private void EnableKinematicMovement()
    {
        Rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
        Rigidbody2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        Rigidbody2D.gravityScale = 0;
        Rigidbody2D.drag = 1;
        Rigidbody2D.mass = kinematicMass;
        ((ITether)this).ToggleCollisionsWithConnections(true);
        IsMoving = false;
        if (MatchmakingSystem.IsJoiningClient == false)
        {
            movementState.Value = MovementType.Stationary;
        }
    }
    /// <summary>
    /// A dynamic body with rotation frozen, full gravity, and half mass. Collisions with tethered
    /// partners are turned off.
    /// </summary>
    private void EnableDynamicMovement()
    {
        Rigidbody2D.bodyType = RigidbodyType2D.Dynamic;
        Rigidbody2D.constraints = RigidbodyConstraints2D.FreezeRotation;
        Rigidbody2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        Rigidbody2D.gravityScale = 1;
        Rigidbody2D.drag = 1.15f;
        Rigidbody2D.mass = dynamicMass;
        ((ITether)this).ToggleCollisionsWithConnections(false);
        IsMoving = true;
        if (MatchmakingSystem.IsJoiningClient == false)
        {
            movementState.Value = MovementType.MovingDynamic;
        }
    }
    private void PlaySquashAudio()
    {
        // Same host/client split as the other RPC pairs: the host plays locally and tells clients,
        // and clients ignore the echo on the host.
        if (MatchmakingSystem.IsHostClient)
        {
            PlaySquashAudioNonHostClientRpc();
        }
        audioSource.clip = squashSound;
        audioSource.Play();
    }
    [ClientRpc]
    private void PlaySquashAudioNonHostClientRpc()
    {
        if (!MatchmakingSystem.IsHostClient)
        {
            PlaySquashAudio();
        }
    }
    private void PlaySquashVFX(int squashTileIndex)
    {
        // Skipped if the tile or its piece is already gone, so no effect appears over an empty
        // cell.
        if (gameManager.Tiles[squashTileIndex] == null || gameManager.Tiles[squashTileIndex].AssignedCounter == null)
        {
            return;
        }
        if (MatchmakingSystem.IsHostClient)
        {
            PlaySquashVFXNonHostClientRpc(squashTileIndex);
        }
        Instantiate(squashVFX, gameManager.Tiles[squashTileIndex].transform.position + GameManager.VFXOffset, Quaternion.identity);
    }
    [ClientRpc]
    private void PlaySquashVFXNonHostClientRpc(int squashTileIndex)
    {
        if (!MatchmakingSystem.IsHostClient)
        {
            PlaySquashVFX(squashTileIndex);
        }
    }

    /// <summary>
    /// A breaking spring joint is the trigger for pulling tethered pieces along.
    /// </summary>
    private void OnJointBreak2D(Joint2D brokenJoint)
    {
        MoveTowardTetheredCounters();
    }
    /// <summary>
    /// Acts only on the host or offline, and only when the piece currently being flung has a tether
    /// linking it to this piece. In that case this piece and every partner named in its tethers are
    /// set moving.
    /// </summary>
    private void MoveTowardTetheredCounters()
    {
        bool activatedByFling = false;
        Counter counterBeingFlung = mutatorManager.FlingPowerUp.CounterBeingFlung;
        IEnumerable<ITether.Tether> flungCountersTethers = null;
        if (counterBeingFlung && counterBeingFlung.IsTethered)
        {
            flungCountersTethers = counterBeingFlung.Tethers.Where(tether => tether.originCounter == this || tether.connectedCounter == this);
            if (flungCountersTethers.Count() != 0)
            {
                activatedByFling = true;
            }
        }
        if (IsTethered && Tethers.Count != 0 && MatchmakingSystem.IsJoiningClient == false && activatedByFling)
        {
            EnableMovementOnCounter(this);
            foreach (ITether.Tether tether in Tethers)
            {
                // Each tether names two ends, and the end that is not this piece is the one to
                // move.
                Counter counterToMove = tether.originCounter;
                if (this == tether.originCounter)
                {
                    counterToMove = tether.connectedCounter;
                }
                EnableMovementOnCounter(counterToMove);
            }
        }
    }
    /// <summary>
    /// The pushed piece gets the average velocity of its moving partners as an impulse. For
    /// example, partners at (2, 0) and (0, -4) sum to (2, -4), which averages to (1, -2).
    /// </summary>
    private void EnableMovementOnCounter(Counter counterToMove)
    {
        // Allow for immunity from moving counter if it can move under gravity
        if (counterToMove.IsMoving || counterToMove.gravityStrength > mutatorManager.GravityMutator.GravityStrength)
        {
            return;
        }
        int movingTetherCount = 0;
        Vector2 tetherVelocity = Vector2.zero;
        foreach (ITether.Tether tether in Tethers)
        {
            Counter iterationsCounterToCheck = tether.originCounter;
            if (iterationsCounterToCheck == counterToMove)
            {
                iterationsCounterToCheck = tether.connectedCounter;
            }
            if (iterationsCounterToCheck.IsMoving)
            {
                movingTetherCount++;
                tetherVelocity += iterationsCounterToCheck.Rigidbody2D.velocity;
            }
        }
        if (movingTetherCount > 0)
        {
            tetherVelocity /= movingTetherCount;
        }
        counterToMove.EnableMovement();
        // This must come after EnableMovement, which sets gravityScale to 1. The pulled piece then
        // drifts under light gravity.
        counterToMove.Rigidbody2D.gravityScale = 0.2f;
        counterToMove.Rigidbody2D.AddForce(tetherVelocity, ForceMode2D.Impulse);
    }
}
