using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TileGrid : MonoBehaviour
{
    [SerializeField, Tooltip("The collider game-objects that act as the tile's top/left/bottom/right boundaries, in that order.")] 
    private GameObject[] tileWalls = null;
    private GameManager gameManager = null;

    /// <summary>
    /// Determines when the grid is still preparing itself.
    /// </summary>
    public bool IsAnimating { get; private set; } = true;

    public UnityEvent SpawnAnimationFinishedEvent { get; private set; } = new UnityEvent();

    /// <summary>
    /// Called by the animator when the spawn animation finishes.
    /// </summary>
    public void AnimationFinished()
    {
        if (SpawnAnimationFinishedEvent != null)
        {
            SpawnAnimationFinishedEvent.Invoke();
        }

        // Cleared after the event is raised, so listeners still see IsAnimating as true.
        IsAnimating = false;
    }

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        FindComponents();
    }

    /// <summary>
    /// Start is called before the first frame update.
    /// </summary>
    private void Start()
    {
        SetWallPositions();
    }

    /// <summary>
    /// Finds the components of the tile grid.
    /// </summary>
    private void FindComponents()
    {
        gameManager = FindAnyObjectByType<GameManager>();
    }

    /// <summary>
    /// Moves the walls out to the edges of the tile grid, using the grid's width and height.
    /// </summary>
    private void SetWallPositions()
    {
        if (!gameManager)
        {
            return;
        }
        
        // Calculate the dimensions of the tile grid (width x height)
        GridLayoutGroup gridLayout = GetComponent<GridLayoutGroup>();

        int columns = gridLayout.constraintCount;
        // Rows come from the tile count, so a count that isn't a multiple of the column count
        // drops the partial last row.
        int rows = gameManager.Tiles.Length / columns;

        // Spacing is cast to int before multiplying, so fractional spacing is dropped; spacing is
        // counted once per column and once per row.
        int horiz = (int)gridLayout.spacing.x * columns;
        int vert = (int)gridLayout.spacing.y * rows;

        float width = (columns * gridLayout.cellSize.x) + horiz;
        float height = (rows * gridLayout.cellSize.y) + vert;

        // Halved because each wall is moved from the grid centre out to its own edge.
        Vector2 dimensions = new Vector2(width, height) * 0.5f;

        // Move each wall in the direction the normal points, in half the length's position.

        // Top Wall moves up.
        tileWalls[0].transform.localPosition += Vector3.up * dimensions.y;

        // Left Wall moves left.
        tileWalls[1].transform.localPosition += Vector3.left * dimensions.x;

        // Bottom Wall moves down.
        tileWalls[2].transform.localPosition += Vector3.down * dimensions.y;

        // Right Wall moves right.
        tileWalls[3].transform.localPosition += Vector3.right * dimensions.x;
    }
}
