using UnityEngine;

/// <summary>
/// The match's turn timeline. After each turn it gives each enabled power-up mutator its chance to spawn a power-up.
/// </summary>
public class Timeline : MonoBehaviour
{
    /// <summary>Has the timeline been set up for the current match?</summary>
    public bool Initialised { get; private set; } = false;

    private GameManager gameManager = null;
    private MutatorManager mutatorManager = null;

    /// <summary>
    /// Sets the timeline up for a match.
    /// </summary>
    /// <param name="enteringGameScene">True when the game scene has just loaded, which finds the managers and listens for turn ends; false for a restarted match, which keeps them.</param>
    public void InitialiseTimeline(bool enteringGameScene)
    {
        if (enteringGameScene)
        {
            gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
            mutatorManager = GameObject.FindGameObjectWithTag("Mutator Manager").GetComponent<MutatorManager>();
            gameManager.EndTurnEvent.AddListener(TurnEndedCallback);
        }

        Initialised = true;
    }
    // End of InitialiseTimeline.

    private void Start()
    {
        InitialiseTimeline(true);
    }
    // End of Start.

    /// <summary>
    /// Asks each power-up mutator whether its power-up spawns for the next player, and spawns it if so.
    /// </summary>
    private void TurnEndedCallback()
    {
        // Only the host or a local game spawns power-ups.
        if (MatchmakingSystem.IsJoiningClient) return;

        foreach (PowerUpMutator powerUp in new PowerUpMutator[] { mutatorManager.BridgeGapPowerUp, mutatorManager.BombPowerUp, mutatorManager.FlingPowerUp })
        {
            // GenerateCounters retries until it finds an empty tile, so nothing spawns on a full grid.
            if (!System.Array.Exists(gameManager.Tiles, tile => tile && !tile.AssignedCounter)) return;

            if (powerUp.ShouldSpawn(powerUp.IsEnabled, powerUp.SpawnChance, gameManager.NextPlayersTurn))
            {
                powerUp.GenerateCounters();
            }
        }
    }
    // End of TurnEndedCallback.
}
