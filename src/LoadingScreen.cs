/*
 * Runs one persistent loading screen that covers the view with LoadingBlock children while
 * MatchmakingSystem reports a scene load or unload, then uncovers it. Each frame,
 * CheckForLoadEvent starts the covering when a load begins and reverses the blocks after it ends.
 * WaitForTimelineToInitialise sets FinishedLoading once a Timeline is initialised or waiting gives
 * up. Blocks report progress through LoadingBlockInPlace, and callers can await
 * PlayingOpeningAnimation until covering completes.
 */
using UnityEngine;
using System.Threading.Tasks;

public class LoadingScreen : MonoBehaviour
{
    public static LoadingScreen Singleton { get; private set; }

    public bool IsActive { get; private set; } = false;
    public bool IsLoading { get; private set; } = false;
    public bool FinishedLoading { get; private set; } = true;
    public bool HidingLoadingScreen { get; private set; } = false;
    public bool AnimationFinished { get; private set; } = true;

    // The parent game-object that contains all of the loading blocks.
    [SerializeField, Tooltip("The parent game-object that contains all of the loading blocks.")]
    private GameObject loadingScreen = null;
    private LoadingBlock[] loadingBlocks = null;

    private MatchmakingSystem matchmakingSystem = null;
    private GameManager gameManager = null;

    /// <summary>
    /// Receives the running count of blocks that reached their destination; with 5 blocks, counts 1
    /// to 4 do nothing and 5 ends the animation.
    /// </summary>
    public void LoadingBlockInPlace(int blocksInPlace)
    {
        if (loadingBlocks.Length == 0)
        {
            return;
        }

        if (blocksInPlace >= loadingBlocks.Length)
        {
            // All loading blocks are in place covering the screen
            AnimationFinished = true;

            if (HidingLoadingScreen)
            {
                loadingScreen.SetActive(false);
                HidingLoadingScreen = false;
            }
        }
    }

    /// <summary>
    /// Returns at once unless the screen is currently covering during a load; otherwise polls every
    /// 300 ms until the last block reports in place.
    /// </summary>
    public async Task PlayingOpeningAnimation()
    {
        // Returning early if there's no validity to the loading screen.
        if (!loadingScreen || loadingScreen.activeInHierarchy == false || loadingBlocks.Length == 0 || !IsLoading || HidingLoadingScreen)
        {
            return;
        }

        while (!AnimationFinished)
        {
            await Task.Delay(300);
        }
    }

    private void Awake()
    {
        // Any second instance destroys itself, so only the first survives scene loads through
        // DontDestroyOnLoad.
        if (Singleton && Singleton != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Singleton = this;

            FindComponents();

            if (loadingScreen)
            {
                loadingScreen.SetActive(false);
            }

            DontDestroyOnLoad(gameObject);
        }
    }

    private void Update()
    {
        CheckForLoadEvent();
    }

    private void OnEnable()
    {
        IsActive = true;
    }

    private void OnDisable()
    {
        IsActive = false;
    }

    private void FindComponents()
    {
        if (!matchmakingSystem)
        {
            matchmakingSystem = MatchmakingSystem.Singleton ?? FindFirstObjectByType<MatchmakingSystem>();
        }

        if (!gameManager)
        {
            gameManager = FindAnyObjectByType<GameManager>();
        }

        // Inactive children are included because the blocks sit under loadingScreen, which stays
        // hidden between loads.
        loadingBlocks = GetComponentsInChildren<LoadingBlock>(true);
    }

    private async void CheckForLoadEvent()
    {
        if (!matchmakingSystem)
            return;

        if (matchmakingSystem.IsLoading || matchmakingSystem.IsUnloadingAScene)
        {
            // IsLoading keeps the covering from restarting on every frame of one load; background
            // loads show no screen.
            if (IsLoading || matchmakingSystem.IsLoadingInBackground)
            {
                return;
            }

            // Activating the loading screen
            loadingScreen.SetActive(true);

            // Updating secondary attributes
            IsLoading = true;
            FinishedLoading = false;
            AnimationFinished = false;
            HidingLoadingScreen = false;

            // Preparing loading blocks
            for (int i = 0; i < loadingBlocks.Length; i++)
            {
                loadingBlocks[i].Initialise();
            }

            // Checking for events to finish this loading screen
            WaitForTimelineToInitialise();
        }
        else
        {
            // Uncovering waits for FinishedLoading, so the screen stays up after loading stops
            // until the Timeline check completes.
            if (HidingLoadingScreen || !FinishedLoading)
            {
                return;
            }

            // Updating secondary attributes
            IsLoading = false;

            // Preparing loading blocks
            for (int i = 0; i < loadingBlocks.Length; i++)
            {
                loadingBlocks[i].Reverse();
            }

            // Updating secondary attributes
            HidingLoadingScreen = true;
            AnimationFinished = false;
        }
    }
    private async Task WaitForTimelineToInitialise()
    {
        // When the game is over, the Timeline wait is skipped and the screen can uncover as soon
        // as loading stops.
        if (gameManager && gameManager.GameOver)
        {
            FinishedLoading = true;
            return;
        }

        Timeline timeline = FindAnyObjectByType<Timeline>();
        int timesWaited = 0;

        while (!timeline || timeline.Initialised == false)
        {
            // Aborts this method if this player cancels matchmaking
            if (GameLobby.Singleton.OnlineMatchCancelledDuringLoad)
            {
                break;
            }

            await Task.Delay(500);
            timesWaited++;

            // Gives up after 30 waits of 500 ms, about 15 seconds, so a missing Timeline cannot
            // hold the screen up indefinitely.
            if (timesWaited >= 30)
            {
                break;
            }

            if (!timeline)
            {
                timeline = FindAnyObjectByType<Timeline>();
            }
        }

        FinishedLoading = true;
    }
}
