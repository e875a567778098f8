using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public abstract class PowerUpMutator : Mutator
{
    // I hate static variables, but it is needed here because when networking is stripped out of this game, the power ups
    // will be None Mutators and not Power Up mutators, which makes sound logic more complicated than it needs to be
    public static UnityEvent PowerUpUsedEvent { get; set; } =  new UnityEvent();
    public static UnityEvent PowerUpResolvedEvent { get; set; } =  new UnityEvent();
    
    private static Dictionary<string, AudioSource> mutatorAudioSources = new Dictionary<string, AudioSource>();
    
    public PowerUpTypes PowerUpType
    {
        get { return powerUpType; } 
        private set { powerUpType = value; }
    }
    [SerializeField, Tooltip("The type of power-up that this mutator spawns.")]
    protected PowerUpTypes powerUpType = PowerUpTypes.Unset;

    public int PowerUpIndex { get { return (int)powerUpType; } set { } }
    
    public int SpawnChance { get { return spawnChance; } set { } }
    [SerializeField, Range(0, 100), Tooltip("")] 
    protected int spawnChance = 5;
    
    protected int previousPlayerToGetPowerUp = -1;
    
    [SerializeField, Tooltip("The prefab of the mutator's power-up counter.")] 
    protected GameObject powerUpPrefab = null;
    
    [SerializeField, Tooltip("The image that represents whether or not the cross player has collected this " +
                          "mutator's power-up.")] 
    protected Image crossPowerUpIcon = null;
    
    [SerializeField, Tooltip("The image that represents whether or not the circle player has collected this " +
                          "mutator's  power-up.")] 
    protected Image circlePowerUpIcon = null;
    
    [SerializeField, Tooltip("The particle effect to spawn when the mutator's power-up is used.")]
    protected GameObject onUseParticleEffect = null;
    
    [SerializeField, Tooltip("The sound to play when the mutator's power-up is used.")] 
    protected AudioClip onUseSound = null;
    

    /// <summary>
    /// Clears the shared static audio sources and events, so the next scene starts without stale
    /// references.
    /// </summary>
    public override void OnDestroy()
    {
        ResetStaticVariables();
    }

    /// <summary>
    /// Audio sources are keyed by GameObject tag, and the first mutator found with a given tag
    /// wins. PlayOnUseSound looks them up by the exact string it is passed.
    /// </summary>
    public static void FindAudioSources()
    {
        Mutator[] mutators = FindObjectsByType<Mutator>(FindObjectsSortMode.None);
        
        // Get AudioSources
        for(int i = 0; i < mutators.Length; i++)
        {            
            if(mutators[i] is PowerUpMutator &&
               mutatorAudioSources.ContainsKey(mutators[i].gameObject.tag) == false)
            {
                mutatorAudioSources.Add(mutators[i].gameObject.tag, mutators[i].GetComponent<AudioSource>());
            }
        }
    }


    /// <summary>
    /// Random.Range with ints excludes the upper bound, so the roll is 0 to 99. A roll of
    /// spawnChance or above blocks a spawn. With spawnChance 5, rolls 0 to 4 spawn, which is 5 in
    /// 100; a chance of 0 never spawns and 100 always does. The same player never receives two
    /// spawns in a row. The starting value of -1 lets either player receive the first one.
    /// </summary>
    public bool ShouldSpawn(bool isEnabled, int spawnChance, int nextPlayersIndex)
    {
        // If it is currently too soon to spawn another power up for the incoming player, or cannot spawn, don't spawn
        if (isEnabled == false ||
            previousPlayerToGetPowerUp == nextPlayersIndex ||
            Random.Range(0, 100) >= spawnChance)
        {
            return false;
        }

        previousPlayerToGetPowerUp = nextPlayersIndex;
        return true;
    }
   
    public abstract bool IsPlacementValid(Tile pressedTile);
    
    public void PowerUpStateChanged(int playerIndex, int powerUpindex, bool collected)
    {
        // An index of -1 updates the icons of every mutator, while any other index only updates
        // the mutator of that type.
        if(gameManager == false || (powerUpindex != (int)powerUpType && powerUpindex != (int)PowerUpTypes.Unset))
        {
            return;
        }
        
        // White marks a collected power-up and black marks one that has not been collected.
        Color newColor = collected ? Color.white : Color.black;
        
        // An index matching neither player changes nothing.
        if (playerIndex == gameManager.Cross.Index)
        {
            crossPowerUpIcon.color = newColor;
        }
        else if (playerIndex == gameManager.Circle.Index)
        {
            circlePowerUpIcon.color = newColor;
        }
    }

    public abstract bool Use(int pressedTile, ref bool placePlayerIdentityCounter);
    
    public void PowerUpUsed(int pressedTile)
    {
        // Unity sadly can play weird with cleaning up old references after loading the game scene, so
        // we must make sure the game manager still exists 
        if(gameManager == false)
        {
            return;
        }
        
        DestroyAfterSetTime destroyAfterSetTime = null;

        // Instantiate the particle effect
        if (onUseParticleEffect != null)
        {
            destroyAfterSetTime = Instantiate(onUseParticleEffect,
                gameManager.Tiles[pressedTile].transform.position + GameManager.VFXOffset,
                Quaternion.identity).GetComponent<DestroyAfterSetTime>();
        }
        
        if (onUseSound != null)
        {
            PlayOnUseSound(powerUpType.ToString(), onUseSound);
        }
        
        
        // PowerUpUsedEvent only fires when the spawned effect carries DestroyAfterSetTime. The
        // resolved event is hooked to that object's destruction, so every used event is later
        // matched by a resolved event.
        if(PowerUpUsedEvent != null && destroyAfterSetTime)
        {
            destroyAfterSetTime.OnDestroyEvent.AddListener(PowerUpResolved);
            
            // Invoke the event that a power up has been used
            PowerUpUsedEvent.Invoke();
        }
    }
    
    [ClientRpc]
    public void PowerUpUsedJoiningClientRpc(int pressedTile)
    {
        // No networking was used, as there is no instance
        if(NetworkManager is not {IsListening: true})
        {
            return;
        }
        
        // Was not the joining client
        if(MatchmakingSystem.IsJoiningClient == false)
        {
            return;
        }

        PowerUpUsed(pressedTile);
    }
    
    public virtual void ToggleTiles()
    {
        // Effectively A power up mutator is selected, but not this one, so stop
        if(gameManager.ThisPlayer.SelectedPowerUp != null && 
           gameManager.ThisPlayer.SelectedPowerUp.PowerUpType != powerUpType)
        {
            return;
        }

        foreach(Tile tile in gameManager.Tiles)
        {
            if(IsPlacementValid(tile))
            {
                tile.ToggleTile(true, Color.white);
            }
            else
            {
                tile.ToggleTile(false, Color.grey);
            }
        }
    }

    public void RemovePowerUpFromPlayers(PowerUpTypes powerUpTypeToRemove)
    {
        // If this is a joining client, they do not need to remove the power up
        if(MatchmakingSystem.IsJoiningClient)
        {
            return;
        }
        
        if(gameManager == false)
        {
            return;
        }

        gameManager.Cross.RemovePowerUp(powerUpTypeToRemove);
        gameManager.Circle.RemovePowerUp(powerUpTypeToRemove);
    }
    
    private static void PlayOnUseSound(string mutatorTag, AudioClip soundToPlay)
    {
        if(mutatorAudioSources.ContainsKey(mutatorTag) == false || 
           soundToPlay == null || 
           mutatorAudioSources[mutatorTag] == null)
        {
            return;
        }

        AudioSource source = mutatorAudioSources[mutatorTag];
        
        source.clip = soundToPlay;
        // The volume is read on every play, so changes to the settings apply to the next sound.
        source.volume = GameSettingsMenu.SFXVolume;
        
        source.Play();
    }

    private static void PowerUpResolved()
    {
        PowerUpResolvedEvent?.Invoke();
    }
    
    /// <summary>
    /// Any power-up mutator being destroyed clears the state shared by all of them. Existing
    /// listeners are dropped and both events are replaced with new instances, so subscribers must
    /// add their listeners again afterwards.
    /// </summary>
    private static void ResetStaticVariables()
    {
        mutatorAudioSources.Clear();
        PowerUpUsedEvent.RemoveAllListeners();
        PowerUpUsedEvent = new UnityEvent();
        PowerUpResolvedEvent.RemoveAllListeners();
        PowerUpResolvedEvent = new UnityEvent();
    }

    public enum PowerUpTypes
    {
        Unset = -1,
        BridgeGapMutator = 0,
        BombMutator = 1,
        FlingMutator = 2,
        /// <summary>
        /// Count equals the number of real types, and Unset (-1) lies outside the 0 to Count-1
        /// range that PowerUpIndex yields for them.
        /// </summary>
        Count = 3
    }
}
