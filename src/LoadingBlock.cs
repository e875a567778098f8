using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each bar drops from a random height until it reaches y 0, then rises back to minimumYPosition
/// when the loading screen hides; LoadingScreen counts arrivals through a shared static counter.
/// </summary>
public class LoadingBlock : MonoBehaviour
{
    public bool ReachedDestination { get; private set; } = false;

    // How quickly the loading block moves to cover the screen.
    [SerializeField, Tooltip("How quickly the loading block moves to cover the screen.")]
    private int moveSpeed = 100;
    private Vector3 moveDirection = Vector3.zero;
    private int minimumYPosition = 1080;
    private int maximumYPosition = 1480;
    /// <summary>
    /// Shared by every block, so it counts arrivals across all bars and is reset whenever any block
    /// is initialised or reversed.
    /// </summary>
    private static int blocksInPlace;

    // The vertical black bar that moves down to cover the screen during a loading screen.
    [SerializeField, Tooltip("The vertical black bar that moves down to cover the screen during a loading screen.")]
    private RectTransform extension = null;

    // All of the possible images that can be displayed at the bottom of a loading block.
    [SerializeField, Tooltip("All of the possible images that can be displayed at the bottom of a loading block.")]
    private Sprite[] loadingImages = null;

    // The image that's displayed at the bottom of a loading block.
    [SerializeField, Tooltip("The image that's displayed at the bottom of a loading block.")]
    private Image loadingImage = null;

    private static LoadingScreen loadingScreen;

    public void Initialise()
    {
        // Updating secondary attributes
        ReachedDestination = false;
        blocksInPlace = 0;
        moveDirection = Vector3.down;

        // Setting random images and positions
        loadingImage.sprite = loadingImages[Random.Range(0, loadingImages.Length)];
        // Range's int overload excludes the maximum, so starting heights run from 1080 to 1479.
        int yPosition = Random.Range(minimumYPosition, maximumYPosition);
        extension.position = new Vector3(extension.position.x, yPosition, extension.position.z);
    }

    public void Reverse()
    {
        // Updating secondary attributes
        ReachedDestination = false;
        blocksInPlace = 0;
        moveDirection = Vector3.up;
    }
    #region Startup Functions
    private void Awake()
    {
        Initialise();
    }

    private void Start()
    {
        FindComponents();
    }
    #endregion Startup Functions

    private void Update()
    {
        MoveLoadingBlock();
    }

    private void OnDestroy()
    {
        // The cached reference is static, so one destroyed block clears it for all blocks; the
        // next FindComponents call looks it up again.
        loadingScreen = null;
    }

    private void FindComponents()
    {
        if (!loadingScreen)
        {
            loadingScreen = LoadingScreen.Singleton ?? FindFirstObjectByType<LoadingScreen>();
        }
    }

    private void MoveLoadingBlock()
    {
        // Looks the loading screen up again after another block's OnDestroy cleared it.
        FindComponents();

        // Blocks only move while the loading screen component is enabled, and stop once they have
        // arrived so each block counts itself only once.
        if (!loadingScreen.IsActive || ReachedDestination)
        {
            return;
        }

        // Moving the loading block
        extension.position += moveDirection * Time.deltaTime * moveSpeed;

        // Checking if more loading blocks need to move in order to cover the screen while loading
        if ((!loadingScreen.HidingLoadingScreen && extension.position.y <= 0f) || (loadingScreen.HidingLoadingScreen && extension.position.y >= minimumYPosition))
        {
            // Clamping removes the overshoot of the last frame so the bar rests exactly at 0 or at
            // minimumYPosition.
            extension.position = new Vector3(extension.position.x, Mathf.Clamp(extension.position.y, 0f, minimumYPosition), extension.position.z);
            ReachedDestination = true;
            blocksInPlace++;
            // The running count is passed on so the screen can tell when the last bar has arrived.
            loadingScreen.LoadingBlockInPlace(blocksInPlace);
        }
    }
}
