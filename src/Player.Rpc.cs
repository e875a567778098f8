using Unity.Netcode;

public partial class Player {
    #region // Power-up RPCs

    //Gets the mutator manager's power-up of the specified type (null if 'unset')
    private PowerUpMutator GetPowerUp(PowerUpMutator.PowerUpTypes powerUpType) {
        switch (powerUpType) {
            case PowerUpMutator.PowerUpTypes.BridgeGapMutator: return mutatorManager.BridgeGapPowerUp;
            case PowerUpMutator.PowerUpTypes.BombMutator: return mutatorManager.BombPowerUp;
            case PowerUpMutator.PowerUpTypes.FlingMutator: return mutatorManager.FlingPowerUp;
            default: return null;
        }
    }

    //Makes a joining client's copy of this player collect the power-up the host's copy collected
    [ClientRpc]
    private void CollectJoiningClientRpc(PowerUpMutator.PowerUpTypes powerUpToCollect) {
        //The host has already collected it
        if (MatchmakingSystem.IsHostClient) { return; }
        Collect(GetPowerUp(powerUpToCollect));
    }

    //Makes a joining client's copy of this player remove the power-up the host's copy removed
    [ClientRpc]
    private void RemovePowerUpJoiningClientRpc(PowerUpMutator.PowerUpTypes powerUpToRemove) {
        //The host has already removed it
        if (MatchmakingSystem.IsHostClient) { return; }
        RemovePowerUp(powerUpToRemove);
    }

    //Sent by a joining client so that the host selects the power-up for the named player
    [ServerRpc(RequireOwnership = false)]
    public void SelectPowerUpServerRpc(string playerName, PowerUpMutator.PowerUpTypes powerUpToSelect) {
        if (gameManager.Cross.Name == playerName) { gameManager.Cross.SelectPowerUp(powerUpToSelect); }
        else if (gameManager.Circle.Name == playerName) { gameManager.Circle.SelectPowerUp(powerUpToSelect); }
    }

    #endregion
}
