/*
 * Runs the bomb power-up: using it on a tile destroys the counters on that tile and on its up,
 * left, down and right neighbours, and never places the player's own counter. GenerateCounters
 * spawns the power-up on a randomly picked tile that has no counter. Reset and generation return
 * early on a joining client, while Use reports the blast through PowerUpUsed and the
 * joining-client RPC. Disabling hides both icons, removes the power-up from the players and clears
 * its counters.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections.Generic;

public class BombMutator : PowerUpMutator
{
	public override void ResetMutator()
	{
		if (MatchmakingSystem.IsJoiningClient)
			return;

		gameManager.Cross.RemovePowerUp(powerUpType);
		gameManager.Circle.RemovePowerUp(powerUpType);

        ClearCounters();
    }

	public override bool IsPlacementValid(Tile pressedTile)
    {
		return true;
    }

	public override bool Use(int pressedTile, ref bool placePlayerIdentityCounter)
	{
		// Cleared before the check, so the caller never places its own counter after a bomb,
		// whether the use succeeds or not.
		placePlayerIdentityCounter = false;

		if (IsEnabled && IsPlacementValid(gameManager.Tiles[pressedTile]))
        {
            DestroyCounters(pressedTile);

            PowerUpUsed(pressedTile);
			PowerUpUsedJoiningClientRpc(pressedTile);
            return true;
        }
		else
			return false;
	}

	public override void ToggleTiles()
    {
		// Tiles are only toggled for a player whose CanBomb flag is set.
		if (!gameManager.ThisPlayer.CanBomb)
			return;

		base.ToggleTiles();
    }

	public override void GenerateCounters()
	{
        if (!IsEnabled || MatchmakingSystem.IsJoiningClient)
            return;

        base.GenerateCounters();

        int randomPosition = Random.Range(0, gameManager.Tiles.Length);

        // Redraws the index until it lands on a tile with no counter.
        while (gameManager.Tiles[randomPosition].AssignedCounter)
        {
            randomPosition = Random.Range(0, gameManager.Tiles.Length);
        }

        Counter.Spawn(powerUpPrefab, randomPosition, Quaternion.identity);

    }

	protected override void Awake()
    {
		base.Awake();

        crossPowerUpIcon.color = Color.black;
        circlePowerUpIcon.color = Color.black;
    }

	protected override void Start()
    {
		base.Start();
		gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
	}

    protected override void Update()
	{
		base.Update();
	}

    protected override bool Enable()
    {
        if (!base.Enable())
            return false;

        crossPowerUpIcon.gameObject.SetActive(true);
        circlePowerUpIcon.gameObject.SetActive(true);

        return true;
    }

    protected override bool Disable()
    {
        if (!base.Disable())
            return false;

        crossPowerUpIcon.gameObject.SetActive(false);
        circlePowerUpIcon.gameObject.SetActive(false);

        RemovePowerUpFromPlayers(powerUpType);
        ClearCounters();

        return true;
    }

    protected override void ToggleActiveState()
    {
        base.ToggleActiveState();
    }

	#region UTILITY

	private void DestroyCounters(int centralTileIndex)
	{
		// The centre and its four orthogonal neighbours; a neighbour past the board edge is a null
		// tile, which the check below skips.
		List<Tile> tiles = new List<Tile>();

		tiles.Add(gameManager.Tiles[centralTileIndex]);
		tiles.Add(gameManager.Tiles[centralTileIndex].Up.tile);
		tiles.Add(gameManager.Tiles[centralTileIndex].Left.tile);
		tiles.Add(gameManager.Tiles[centralTileIndex].Down.tile);
		tiles.Add(gameManager.Tiles[centralTileIndex].Right.tile);

		foreach (Tile tile in tiles)
		{
			if (!tile || !tile.AssignedCounter)
                continue;

            Destroy(tile.AssignedCounter.gameObject);
            // Freed at once: Destroy waits for the end of the frame, and the tiles are refreshed before then.
            tile.UnassignCounter(tile.AssignedCounter);
		}
	}

	#endregion

}
