using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;
using System.Collections.Generic;

/// <summary>
/// Contains the scripting to manipulate the Tile ID spaces in the game.
/// <para/> Is used to store counters in tile objects, so that tile is an assignment in the counter's binary tree (below).
/// </summary>
public partial class Tile : MonoBehaviour
{
    /// <summary>
    /// A reference to the GameObject so all Tiles store one reference rather than setting their component every start function.
    /// </summary>
    private static GameObject selectedTileOutline;

    /// <summary>
    /// Used to look up user grid coordinates.
    /// </summary>
    private static GameManager gameManager;

    // the components of each tile.
    private Button tileButton = null;
    private Image tileImage = null;

    /// <summary>
    /// The cursor icon script, to pass the origin position of the "JUST PLACED" FX to.
    /// </summary>
    private static CursorScript cursorScript;

    /// <summary>
    /// The tile grid, used to check whether the grid is still animating.
    /// </summary>
    private static TileGrid tileGrid;

    /// <summary>
    /// The mutator manager, used to access the fling power-up.
    /// </summary>
    private static MutatorManager mutatorManager;

    /// <summary>
    /// A pseudo-binary tree. Stores the tile in any one of 8 directions away from the current tile.
    /// Most tiles store 8, but corners store 3 and square edges store 5.
    /// </summary>
    private AdjacentTile[] adjacentTiles = new AdjacentTile[(int)TileID.Count];

    /// <summary>
    /// Because tiles are Instantiated at different parent sizes, this value can only be relied upon to act as x/y <see cref="float"/> values at 2, 5, 7, and 9, as those tiles are when they are selected.
    /// </summary>
    public static float HorizontalDistance { get; private set; }

    /// <summary>
    /// Because tiles are Instantiated at different parent sizes, this value can only be relied upon to act as x/y <see cref="float"/> values at 2, 5, 7, and 9, as those tiles are when they are selected.
    /// </summary>
    public static float VerticalDistance { get; private set; }

    /// <summary>
    /// Because tiles are Instantiated at different parent sizes, this value can only be relied upon to act as x/y <see cref="float"/> values at 2, 5, 7, and 9, as those tiles are when they are selected.
    /// </summary>
    public static float DiagonalDistance { get; private set; }

    /// <summary>
    /// The smallest value between <see cref="HorizontalDistance"/> and <see cref="VerticalDistance"/>. Is only guaranteed to be accurate when indexing the selected counter's 9 tiles.
    /// </summary>
    public static float SmallestDistanceToAdjacentTile { get; private set; }

    /// <summary>
    /// The largest value between <see cref="HorizontalDistance"/> and <see cref="VerticalDistance"/>. Is only guaranteed to be accurate when indexing the selected counter's 9 tiles.
    /// </summary>
    public static float GrestestDistanceToAdjacentTile { get; private set; }

    /// <summary>
    /// The direction of a neighbouring tile from this tile.
    /// </summary>
    public enum TileID
    {
        Unset = -1,

        UpLeft,
        Up,
        UpRight,
        Left,
        Right,
        DownLeft,
        Down,
        DownRight,
        Count,
    }

    public struct AdjacentTile
    {
        public Tile tile;
        public int index;
        public TileID id;
    }

    /// <summary>
    /// The tile's position in the grid's list of tiles.
    /// </summary>
    public int Index { get; set; } = -1;

    // grid coordinates.
    public  int XCoordinate { get; set; } = 0;
    public int YCoordinate { get; set; } = 0;
    public string Coordinates { get; set; } = "";

    /// <summary>
    /// When a counter is placed on a tile, a reference is cached here. Use for binary tree logic in score line creation, removing counters, etc. When <see langword="null"/>, the tile is not occupied.
    /// </summary>
    public Counter AssignedCounter { get; private set; } = null;

    /// <summary>
    /// When a counter is moving around on the board, it is cached here.
    /// </summary>
    public List<Counter> PassingCounters { get; private set; } = new List<Counter>();

    /// <summary>
    /// The sprite of the last counter assigned to this tile.
    /// </summary>
    public Sprite PreviousCountersSprite { get; private set; } = null;

    /// <summary>
    /// The position the selected tile outline is moved to when no tile is highlighted.
    /// </summary>
    private Vector3 offscreenPosition = Vector3.one * 100f;

    /// <summary>
    /// Bulk function to house all find component calls for the shared managers and this tile's own components.
    /// </summary>
    private void FindComponents()
    {
        if (gameManager == null)
        {
            gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
        }

        if (mutatorManager == null)
        {
            mutatorManager = GameObject.FindGameObjectWithTag("Mutator Manager").GetComponent<MutatorManager>();
        }

        if (cursorScript == null)
        {
            cursorScript = GameObject.FindGameObjectWithTag("Cursor Helper Icon").GetComponent<CursorScript>();
        }

        if (!tileGrid)
        {
            tileGrid = GameObject.FindGameObjectWithTag("Tile Grid").GetComponent<TileGrid>();
        }

        // find this tile's components.
        tileButton = GetComponent<Button>();
        tileImage = GetComponent<Image>();
    }

    /// <summary>
    /// Assigns a counter to this tile if the counter is not moving and the tile is empty, saving the counter's <see cref="Sprite"/> to <see cref="PreviousCountersSprite"/>.
    /// Moving counters are recorded in <see cref="PassingCounters"/> instead.
    /// </summary>
    /// <param name="counterToAssign"> The <see cref="Counter"/> reference to assign to this tile. </param>
    public void AssignCounter(Counter counterToAssign)
    {
        // if tile is not occupied and the counter in question is not moving, then save the reference to the Counter.
        if (!counterToAssign.IsMoving)
        {
            // if the tile is empty, set the counter reference.
            if (!AssignedCounter)
            {
                AssignedCounter = counterToAssign;
                PreviousCountersSprite = counterToAssign.GetComponent<SpriteRenderer>().sprite;

                // if the counter being assigned is in the passed counters, remove it.
                if (PassingCounters.Contains(counterToAssign))
                {
                    // A counter that settles here is taken off the passing list so it is not kept
                    // as both occupant and passer.
                    PassingCounters.Remove(counterToAssign);
                }
            }
            // if the tile is occupied, do not change the counter reference.
            else
            {
                return;
            }
        }
        else
        {
            // if the tile is already accepted in the unoccupied logic, do not also add it to passed tiles.
            if (!PassingCounters.Contains(counterToAssign))
            {
                PassingCounters.Add(counterToAssign);
            }
        }

        
    }

    /// <summary>
    /// Function designed to remove a counter reference from this tile.
    /// <para/>
    /// Checks for the tile's assigned counter being passed as the function's <paramref name="counterToRemove"/> argument.
    /// </summary>
    /// <param name="counterToRemove"> The counter needing to be de-assigned from this tile. </param>
    public void UnassignCounter(Counter counterToRemove)
    {
        // save counter's current sprite before counter is removed from tile.
        if (AssignedCounter)
        {
            // The sprite is saved even when a different counter is being removed, so the previous
            // sprite always reflects the current occupant.
            PreviousCountersSprite = AssignedCounter.GetComponent<SpriteRenderer>().sprite;
        }

        if (AssignedCounter == counterToRemove)
        {
            AssignedCounter = null;
        }

        // if the passed counter exists in this tile, then remove it from the passing list.
        if (PassingCounters.Contains(counterToRemove))
        {
            PassingCounters.Remove(counterToRemove);
        }
    }

    /// <summary>
    /// Updates <see cref="PreviousCountersSprite"/> to the assigned counter's current sprite.
    /// </summary>
    public void CountersSpriteChanged()
    {
        PreviousCountersSprite = AssignedCounter.GetComponent<SpriteRenderer>().sprite;
    }

    /// <summary>
    /// Public function for user interaction - required to have 81 instances of this per gameplay grid.
    /// </summary>
    public void Place()
    {
        // get reference to the gameManager to tell it to place this counter.

        // if not connected to lobby, single-player game.
        if (!MatchmakingSystem.IsOnline)
        {
            gameManager.TakeTurn(gameManager.WhoseTurnIsIt.Name, Index);
        }
        // if online, find which player the user is using and pass this index (Index).
        else
        {
            // if connected as host, find which player the locally controlled user is.
            if (MatchmakingSystem.IsHostClient)
            {
                gameManager.TakeTurn(gameManager.ChosenPlayer.Name, Index);
            }
            else if (MatchmakingSystem.IsJoiningClient)
            {
                // if connected as client, find which player the locally controlled user is.
                // because fling spots are generated on the host, we want to save the fling mutator's generated fling positions to match up.
                if (gameManager.ChosenPlayer.SelectedPowerUp is FlingMutator)
                {
                    // Fling positions are produced on the host, so the joining client fetches them
                    // before sending its turn so both sides use the same spots.
                    mutatorManager.FlingPowerUp.GetFlingVariables(Index);
                }

                // tell the host (server) which tile was placed on.
                gameManager.TakeTurnServerRpc(gameManager.ChosenPlayer.Name, Index);
            }
        }
    }

    /// <summary>
    /// Tells the <see cref="GameManager"/> to show or hide the properties of this tile's counter.
    /// </summary>
    /// <param name="showInfo"> Whether to show the information or not. </param>
    public void ShowCounterProperties(bool showInfo)
    {
        gameManager.ShowCounterProperties(showInfo, Index);
    }

    /// <summary>
    /// Toggles the tile's <see cref="Button.interactable"/> variable and sets the greyed-out state of the tile.
    /// </summary>
    /// <param name="interactable"> Determines whether the button state is interactable (<see langword="true"/>) or not (<see langword="false"/>). </param>
    public void ToggleTile(bool interactable, Color colour)
    {
        // start greyed-out, and become active (lit-up) when they can be clicked.
        // check whether to allow tile to receive click events or not.
        tileButton.interactable = interactable;

        // set tile's colour to light-up when active, dim when inactive.
        tileImage.color = colour;
    }

    /// <summary>
    /// Checks whether a new counter can be placed in this tile, specifically towards the bottom of each column of tiles, and sets the tile's state accordingly.
    /// </summary>
    public void UpdateInteractableState()
    {
        // determine if the tile has a Counter assigned to it.
        bool occupied = AssignedCounter != null;

        // look for a power-up counter in the tile - counters can be placed over power-up counters.
        bool previousIsPowerUp = AssignedCounter?.CounterType == Counter.CounterTypes.PowerUp;

        // a tile occupied by anything other than a power-up counter can't be placed on.
        if (AssignedCounter && !previousIsPowerUp)
        {
            // Tiles holding any counter but a power-up are the only ones made non-interactable.
            ToggleTile(false, Color.grey);

            return;
        }

        // if the tile below has a counter...
        bool tileBelowIsOccupied = Down.tile?.AssignedCounter;

        // True unless the tile below holds a power-up counter; an empty tile below also counts as
        // true, so tileBelowIsOccupied is what rules that case out.
        bool tileBelowIsNotPowerUp = Down.tile?.AssignedCounter?.CounterType != Counter.CounterTypes.PowerUp;

        // if the tile beneath it doesn't exist...
        bool noTileBelow = !Down.tile;

        // set the tile grid to be interactable if the above statements came out true.
        if ((!occupied || previousIsPowerUp) && (noTileBelow || tileBelowIsOccupied && tileBelowIsNotPowerUp))
        {
            ToggleTile(true, Color.white);
        }
        else
        {
            // The button stays interactable even when greyed out; only the colour signals that
            // this spot is not a valid placement.
            ToggleTile(true, Color.grey);
        }
    }

    /// <summary>
    /// Moves <see cref="selectedTileOutline"/> onto this tile, or off-screen.
    /// </summary>
    /// <param name="highlighted"> If <see langword="true"/>, it moves the outline onto this tile. </param>
    public void Highlight(bool highlighted)
    {
        // can't highlight a non-existent object.
        if (!selectedTileOutline)
        {
            return;
        }

        if (highlighted)
        {
            selectedTileOutline.transform.position = transform.position;
        }
        else
        {
            selectedTileOutline.transform.position = offscreenPosition;
        }
    }

    private void Awake()
    {
        // get components.
        FindComponents();

        // save references to adjoining tiles only for the selected counter.
        FindAdjacentTiles();

        // save this tile's X and Y coordinates.
        GridLayoutGroup grid = GameObject.FindGameObjectWithTag("Tile Grid")?.GetComponent <GridLayoutGroup>();
        if (grid)
        {
            // Coordinates are 1-based, so index 0 on a 9-column grid is (1, 1) and index 10 is (2,
            // 2). Index is read here in Awake, so it has to be set before this runs or every tile
            // gets the coordinates of index -1.
            XCoordinate = ((Index % grid.constraintCount) + 1);
            YCoordinate = ((Index / grid.constraintCount) + 1);
            Coordinates = XCoordinate.ToString() + ", " + YCoordinate.ToString();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Find our object in the scene once so all Tiles reference it without having to search for the gameObject again.
        if (!selectedTileOutline)
        {
            selectedTileOutline = GameObject.FindGameObjectWithTag("SelectedTileOutline");
        }
    }

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    private void Update()
    {
        SetDistancesBetweenTiles();
    }

    #region Custom Functions

    /// <summary>
    /// Sets the distances between the GUI tiles. Used to set the horizontal, vertical, diagonal, smallest, and greatest distances between tiles. The update can exit early on
    /// any evaluation that has had its value set.
    /// </summary>
    private void SetDistancesBetweenTiles()
    {
        // we don't need to set the distances while animating, as tiles are in unnatural positions.
        if (tileGrid.IsAnimating)
        {
            return;
        }

        // we can ignore setting the value after locking in the variable. Means we don't have wasted CPU time every frame.
        if (HorizontalDistance == 0 && Right.tile)
        {
            HorizontalDistance = Vector2.Distance(transform.position, Right.tile.transform.position);
        }

        // we can ignore setting the value after locking in the variable. Means we don't have wasted CPU time every frame.
        if (VerticalDistance == 0 && Up.tile)
        {
            VerticalDistance = Vector2.Distance(transform.position, Up.tile.transform.position);
        }

        // we can ignore setting the value after locking in the variable. Means we don't have wasted CPU time every frame.
        if (DiagonalDistance == 0 && UpRight.tile)
        {
            DiagonalDistance = Vector2.Distance(transform.position, UpRight.tile.transform.position);
        }

        // we can ignore setting the value after locking in the variable. Means we don't have wasted CPU time every frame.
        if (SmallestDistanceToAdjacentTile == 0 && HorizontalDistance != 0 && VerticalDistance != 0 && DiagonalDistance != 0)
        {
            // The nearer of the horizontal and vertical neighbours.
            SmallestDistanceToAdjacentTile = Mathf.Min(HorizontalDistance, VerticalDistance);
        }

        // we can ignore setting the value after locking in the variable. Means we don't have wasted CPU time every frame.
        if (GrestestDistanceToAdjacentTile == 0 && HorizontalDistance != 0 && VerticalDistance != 0 && DiagonalDistance != 0)
        {
            GrestestDistanceToAdjacentTile = DiagonalDistance;
        }
    }

    /// <summary>
    /// Creates the entry for a neighbouring tile. Indexes outside the grid produce an entry without a tile and with an index of -1.
    /// </summary>
    /// <param name="adjacentTileID"> The direction of the neighbouring tile. </param>
    /// <param name="adjacentTileIndex"> The grid index of the neighbouring tile. </param>
    internal static AdjacentTile CreateAdjacentTile(TileID adjacentTileID, int adjacentTileIndex)
    {
        AdjacentTile adjacentTile = default(AdjacentTile);
        // Only the flat index range is checked here; the caller has to pass -1 or an out-of-range
        // index for neighbours that would wrap to the next row.
        adjacentTile.tile = adjacentTileIndex < 0 || adjacentTileIndex >= gameManager.TotalTileCount ? null : gameManager.Tiles[adjacentTileIndex];
        adjacentTile.id = adjacentTileID;
        // Left as -1 when there is no neighbour, so callers test tile rather than index before
        // using it.
        adjacentTile.index = adjacentTile.tile ? adjacentTile.tile.Index : -1;
        return adjacentTile;
    }

    public AdjacentTile[] AdjacentTiles { get { return adjacentTiles; } private set { adjacentTiles = value; } }

    /// <summary>
    /// Get reference for code clarity's sake.
    /// </summary>
    public ref AdjacentTile UpLeft { get { return ref adjacentTiles[(int)TileID.UpLeft]; } }

    /// <summary>
    /// Get reference for code clarity's sake.
    /// </summary>
    public ref AdjacentTile Up { get { return ref adjacentTiles[(int)TileID.Up]; } }

    /// <summary>
    /// Get reference for code clarity's sake.
    /// </summary>
    public ref AdjacentTile UpRight { get { return ref adjacentTiles[(int)TileID.UpRight]; } }

    /// <summary>
    /// Get reference for code clarity's sake.
    /// </summary>
    public ref AdjacentTile Left { get { return ref adjacentTiles[(int)TileID.Left]; } }

    /// <summary>
    /// Get reference for code clarity's sake.
    /// </summary>
    public ref AdjacentTile Right { get { return ref adjacentTiles[(int)TileID.Right]; } }

    /// <summary>
    /// Get reference for code clarity's sake.
    /// </summary>
    public ref AdjacentTile DownLeft { get { return ref adjacentTiles[(int)TileID.DownLeft]; } }

    /// <summary>
    /// Get reference for code clarity's sake.
    /// </summary>
    public ref AdjacentTile Down { get { return ref adjacentTiles[(int)TileID.Down]; } }

    /// <summary>
    /// Get reference for code clarity's sake.
    /// </summary>
    public ref AdjacentTile DownRight { get { return ref adjacentTiles[(int)TileID.DownRight]; } }
    #endregion
}
