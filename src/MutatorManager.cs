using UnityEngine;

/// <summary>
/// Manages all of the mutators and the mutator displays in the menu.
/// </summary>
public class MutatorManager : MonoBehaviour
{
    public FloatingBlocksMutator FloatingBlocksMutator { get; private set; } = null;
    public BridgeGapMutator BridgeGapPowerUp { get; private set; } = null;

    public BombMutator BombPowerUp { get; private set; } = null;

    public GravityMutator GravityMutator { get; private set; } = null;

    public FlingMutator FlingPowerUp { get; private set; } = null;

    private GameManager gameManager = null;

    /// <summary>
    /// Call to regenerate all of the mutators that are currently active and update their mutators.
    /// </summary>
    public void OnRegenerateMutators()
    {
        // After the game is over, mutators are left as they are.
        if (gameManager.GameOver) return;

        // Floating blocks are regenerated rather than reset, so the current slider settings are
        // kept. Gravity is skipped because it spawns nothing here.
        if (FloatingBlocksMutator.IsEnabled)
        {
            FloatingBlocksMutator.RegenerateCounters();
        }

        if (BridgeGapPowerUp.IsEnabled)
        {
            BridgeGapPowerUp.ResetMutator();
        }

        if (BombPowerUp.IsEnabled)
        {
            BombPowerUp.ResetMutator();
        }

        if (FlingPowerUp.IsEnabled)
        {
            FlingPowerUp.ResetMutator();
        }
    }

    private void Awake()
    {
        // Each tagged object must exist in the scene when this runs, or the GetComponent call
        // throws.
        FloatingBlocksMutator = GameObject.FindGameObjectWithTag("FloatingBlocksMutator").GetComponent<FloatingBlocksMutator>();
        BridgeGapPowerUp = GameObject.FindGameObjectWithTag("BridgeGapMutator").GetComponent<BridgeGapMutator>();
        BombPowerUp = GameObject.FindGameObjectWithTag("BombMutator").GetComponent<BombMutator>();
        GravityMutator = GameObject.FindGameObjectWithTag("GravityMutator").GetComponent<GravityMutator>();
        FlingPowerUp = GameObject.FindGameObjectWithTag("FlingMutator").GetComponent<FlingMutator>();
        PowerUpMutator.FindAudioSources();
    }

    private void Start()
    {
        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
        gameManager.GameResetEvent.AddListener(GameResetCallback);
    }

    /// <summary>
    /// Removes all power ups from both players.
    /// </summary>
    private void RemoveAllPowerUps()
    {
        // Unset is passed so that both players lose every power up, not one type.
        gameManager.Cross.RemovePowerUp(PowerUpMutator.PowerUpTypes.Unset);
        gameManager.Circle.RemovePowerUp(PowerUpMutator.PowerUpTypes.Unset);
    }

    /// <summary>
    /// Resets all mutators.
    /// </summary>
    private void ResetAllMutators()
    {
        FloatingBlocksMutator.ResetMutator();
        BridgeGapPowerUp.ResetMutator();
        BombPowerUp.ResetMutator();
        GravityMutator.ResetMutator();
        FlingPowerUp.ResetMutator();
    }

    #region Call from Events

    /// <summary>
    /// Event callback invoked when the game is reset, primarily online.
    /// </summary>
    private void GameResetCallback()
    {
        // Power ups are removed from both players before each mutator resets its own counters.
        RemoveAllPowerUps();
        ResetAllMutators();
    }
    #endregion
}
