using Unity.Netcode;
using Unity.Netcode.Components;
using Unity.Services.Lobbies.Models;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


using TMPro;


/// <summary>
/// A singleton class that stores the selected game and mutator setting values, handles fetching them from other classes, and applies them to other classes.
/// </summary>
public class MatchSettings : NetworkBehaviour
{
    /// <summary>
    /// Static state survives scene loads together with the DontDestroyOnLoad singleton. Presets and
    /// saved settings persist across matches.
    /// </summary>
    public static MatchSettings Singleton { get; private set; } = null;

    public static bool GameSettingsSaved { get; private set; } = false;
    public static bool MutatorSettingsSaved { get; private set; } = false;

    /// <summary>
    /// Starts true so that the host's first save always sends its settings to joining clients.
    /// </summary>
    public static bool GameSettingsChangedSinceSave { get; private set; } = true;
    public static bool MutatorSettingsChangedSinceSave { get; private set; } = true;

    // The values of the game settings. They are stored in an array that matches the list of game settings defined in the GameSettings class file
    private static Setting.SettingData[] gameSettings = new Setting.SettingData[4];

    // The values of the mutator settings. They are stored in an array that matches the list of mutator settings defined in the Mutators class file
    private static MutatorSettings.SettingsData[] mutatorSettings = new MutatorSettings.SettingsData[(int)Mutator.MutatorTypes.Count];

    public static Setting.SettingData[] GameSettings
    {
        get
        {
            return gameSettings;
        }
        // The empty setter makes the property read-only from outside. Callers receive the live
        // array itself, not a copy.
        private set { }
    } // GameSettings

    public static MutatorSettings.SettingsData[] MutatorSettings
    {
        get
        {
            return mutatorSettings;
        }
        private set { }
    } // MutatorSettings

    /// <summary>
    /// A struct that holds the indexes of each chosen game setting in a game settings preset.
    /// </summary>
    public struct GameSettingsPreset
    {
        public int[] gameSettingsIndexes;

        /// <param name="gameSettingsIndexes"> The indexes of the chosen game settings for a game settings preset. </param>
        public GameSettingsPreset(int[] gameSettingsIndexes)
        {
            this.gameSettingsIndexes = gameSettingsIndexes;
        }
    } // GameSettingsPreset

    /// <summary>
    /// Each entry is the option index chosen for the matching game setting, in the same order as
    /// gameSettings.
    /// </summary>
    private static GameSettingsPreset shortGamePreset = new GameSettingsPreset(new int[]
    {
        0,
        0,
        0,
        0
    }); // shortGamePreset

    private static GameSettingsPreset mediumGamePreset = new GameSettingsPreset(new int[]
    {
        1,
        1,
        1,
        1
    }); // mediumGamePreset

    private static GameSettingsPreset longGamePreset = new GameSettingsPreset(new int[]
    {
        2,
        2,
        2,
        2,
    }); // longGamePreset

    private static GameSettingsPreset[] gameSettingsPresets = new GameSettingsPreset[]
    {
        shortGamePreset,
        mediumGamePreset,
        longGamePreset,
    }; // gameSettingsPresets

    /// <summary>
    /// The dropdown value indexes gameSettingsPresets directly, so the dropdown's option order must
    /// match this array. If the dropdown cannot be found, this throws.
    /// </summary>
    public static GameSettingsPreset SelectedGameSettingsPreset
    {
        get
        {
            if (!matchPresetSetting)
            {
                FindComponents();
            }

            return gameSettingsPresets[matchPresetSetting.value];
        }
        private set { }
    } // SelectedGameSettingsPreset

    // A dropdown game menu object that lets a player select a game settings preset
    private static TMP_Dropdown matchPresetSetting = null;

    /// <summary>
    /// A struct that holds the state of a mutator and its value.
    /// </summary>
    public struct MutatorSetting
    {
        public bool enabled;
        public int rawValue;

        /// <param name="enabled"> Whether or not this mutator was enabled at the time of a preset's selection. </param>
        /// <param name="rawValue"> The value of this mutator when the mutator settings preset was selected. </param>
        public MutatorSetting(bool enabled, int rawValue)
        {
            this.enabled = enabled;
            this.rawValue = rawValue;
        }
    } // MutatorSetting

    /// <summary>
    /// A struct that holds the enabled states and values of a mutator settings preset.
    /// </summary>
    public struct MutatorSettingsPreset
    {
        public MutatorSetting[] mutatorSettings;

        /// <param name="mutatorSettings"> The mutator setting values that this preset has. </param>
        public MutatorSettingsPreset(MutatorSetting[] mutatorSettings)
        {
            this.mutatorSettings = mutatorSettings;
        }
    } // MutatorSettingsPreset

    /// <summary>
    /// Each preset lists one enabled flag and raw value per mutator slot, in mutator enum order.
    /// </summary>
    private static MutatorSettingsPreset noMutatorsOn = new MutatorSettingsPreset(new MutatorSetting[]
    {
        new MutatorSetting(false, 0),
        new MutatorSetting(false, 0),
        new MutatorSetting(false, 0),
        new MutatorSetting(false, 0),
        new MutatorSetting(false, 0),
        new MutatorSetting(false, 0),
    }); // noMutatorsOn

    private static MutatorSettingsPreset obstacles = new MutatorSettingsPreset(new MutatorSetting[]
    {
        new MutatorSetting(true, 1),
        new MutatorSetting(true, 5),
        new MutatorSetting(true, 8),
        new MutatorSetting(false, 0),
        new MutatorSetting(false, 0),
        new MutatorSetting(false, 0),
    }); // obstacles

    private static MutatorSettingsPreset rockyStart = new MutatorSettingsPreset (new MutatorSetting[]
    {
        new MutatorSetting(true, 2),
        new MutatorSetting(true, 12),
        new MutatorSetting(false, 0),
        new MutatorSetting(false, 0),
        new MutatorSetting(true, 1),
        new MutatorSetting(false, 0),
    }); // rockyStart

    private static MutatorSettingsPreset allMutatorsOn = new MutatorSettingsPreset(new MutatorSetting[]
    {
        new MutatorSetting(true, 3),
        new MutatorSetting(true, 5),
        new MutatorSetting(true, 8),
        new MutatorSetting(true, 0),
        new MutatorSetting(true, 0),
        new MutatorSetting(true, 0),
    }); // allMutatorsOn

    private static MutatorSettingsPreset[] mutatorSettingsPresets = new MutatorSettingsPreset[]
    {
        noMutatorsOn,
        obstacles,
        rockyStart,
        allMutatorsOn,
    }; // mutatorPresets

    /// <summary>
    /// The mutator dropdown's option order must match mutatorSettingsPresets.
    /// </summary>
    public static MutatorSettingsPreset SelectedMutatorSettingsPreset
    {
        get
        {
            if (!mutatorPresetSetting)
            {
                FindComponents();
            }

            return mutatorSettingsPresets[mutatorPresetSetting.value];
        }
        private set { }
    } // SelectedMutatorSettings

    // A dropdown game menu object that lets a player select a mutator settings preset
    private static TMP_Dropdown mutatorPresetSetting = null;

    private static bool isInteractable = true; // Whether or not the player can change the selected values of the match and mutator settings

    private static Setting[] matchSettingScripts = null;
    private static MutatorSettings[] mutatorSettingScripts = null;

    // An event that's invoked when the host sends clients a message to update their match/mutator settings
    private static UnityEvent receivedSettingsChangedRPCEvent = new UnityEvent();


    private static MatchmakingSystem matchmakingSystem = null;
    private static GameLobby gameLobby = null;

    private static GameObject matchSettingsMenu = null;


    /// <summary>
    /// This function subscribes to be invoked when the host client sends an RPC which changes the selected settings to the settings of their game lobby.
    /// </summary>
    /// <param name="callback"> The event/lambda function this function should be invoked by. </param>
    public static void SubscribeToReceivedSettingsChangedRPCEvent(UnityAction callback)
    {
        receivedSettingsChangedRPCEvent.AddListener(callback);
    } // SubscribedToReceivedSettingschangedRPCEvent()

    /// <summary>
    /// This function stops a callback from being invoked by the host client's settings RPC.
    /// </summary>
    /// <param name="callback"> The event/lambda function to remove. </param>
    public static void UnsubscribeFromReceivedSettingsChangedRPCEvent(UnityAction callback)
    {
        receivedSettingsChangedRPCEvent.RemoveListener(callback);
    } // UnsubscribeFromReceivedSettingsChangedRPCEvent()

    /// <summary>
    /// Removes each handler before adding it, so that calling this again from ToggleMenu does not
    /// register duplicate handlers.
    /// </summary>
    public void SubscribeToEvents()
    {
        FindComponents();

        Setting.UnsubscribeFromAnySettingChangedEvent(SettingsChanged);

        matchmakingSystem.UnsubscribeFromMatchStartingEvent(SaveAllSettings);
        matchmakingSystem.UnsubscribeFromMatchStartingEvent(ToggleInteractabilityOfAllSettings);

        gameLobby.UnsubscribeFromPlayerReadyEvent(SaveAllSettings);
        gameLobby.UnsubscribeFromPlayerReadyEvent(ToggleInteractabilityOfAllSettings);

        Setting.SubscribeToAnySettingChangedEvent(SettingsChanged);

        // Offline, settings lock when the match starts. Online, they lock when the player readies
        // up, and newly connected clients are sent the current settings.
        if (!MatchmakingSystem.IsOnline)
        {
            matchmakingSystem.SubscribeToMatchStartingEvent(SaveAllSettings);
            matchmakingSystem.SubscribeToMatchStartingEvent(ToggleInteractabilityOfAllSettings);
        }
        else
        {
            gameLobby.SubscribeToPlayerReadyEvent(SaveAllSettings);
            gameLobby.SubscribeToPlayerReadyEvent(ToggleInteractabilityOfAllSettings);

            // Removed before it is added, so ClientConnected is registered once however often
            // this runs.
            NetworkManager.OnClientConnectedCallback -= ClientConnected;
            NetworkManager.OnClientConnectedCallback += ClientConnected;
        }
    } // SubscribeToEvents() 

    public void SaveAllSettings()
    {
        SaveGameSettings();
        SaveAllMutatorSettings();
    }


    /// <summary>
    /// This function opens and closes the match settings menu.
    /// </summary>
    /// <param name="enabled"> Whether the menu should be enabled or disabled. </param>
    public static void ToggleMenu(bool enabled)
    {
        // The lookup is cached statically. A destroyed menu compares as null, so it is looked up
        // again after a scene change.
        if (!matchSettingsMenu)
        {
            matchSettingsMenu = GameObject.FindGameObjectWithTag("Match Settings Menu Parent");
        }

        if (!matchSettingsMenu)
        {
            return;
        }

        matchSettingsMenu.SetActive(enabled);

        if (enabled)
        {
            FindAnyObjectByType<MatchSettings>().SubscribeToEvents();
            ToggleInteractabilityOfAllSettings(true);
        }
    } // ToggleMenu()

    private void Awake()
    {
        if (Singleton)
        {
            if (Singleton != this)
            {
                // During a soft restart, the duplicate instance is kept instead of destroyed.
                if (SoftRestart.Restarting) return;

                Destroy(gameObject);
            }

            return;
        }

        Singleton = this;

        DontDestroyOnLoad(gameObject);
    } // Awake()

    /// <summary>
    /// This function finds all of the external game settings scripts.
    /// </summary>
    private static void FindComponents()
    {
        if (!matchmakingSystem)
        {
            matchmakingSystem = FindAnyObjectByType<MatchmakingSystem>();
        }

        if (!gameLobby)
        {
            gameLobby = FindAnyObjectByType<GameLobby>();
        }

        // Searches again when the cache is empty or its first element was destroyed by a scene
        // change.
        if (matchSettingScripts == null || matchSettingScripts.Length == 0 || matchSettingScripts[0] == null)
        {
            matchSettingScripts = GameObject.FindGameObjectWithTag("Match Settings Menu")?.GetComponentsInChildren<Setting>(true);
        }

        if (mutatorSettingScripts == null || mutatorSettingScripts.Length == 0 || mutatorSettingScripts[0] == null)
        {
            mutatorSettingScripts = FindObjectsByType<MutatorSettings>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        }

        if (matchPresetSetting == null)
        {
            matchPresetSetting = GameObject.FindGameObjectWithTag("Match Settings Preset Setting")?.GetComponentInChildren<TMP_Dropdown>(true);
        }

        if (mutatorPresetSetting == null)
        {
            mutatorPresetSetting = GameObject.FindGameObjectWithTag("Mutator Settings Preset Setting")?.GetComponentInChildren<TMP_Dropdown>(true);
        }
    } // FindComponents


    /// <summary>
    /// This function toggles whether or not every setting's dropdown menu is clickable.
    /// </summary>
    /// <param name="enabled"> Whether or not game setting should be interactable. </param>
    private static void ToggleInteractabilityOfAllSettings(bool enabled)
    {
        FindComponents();

        // Joining clients are always locked out, since their settings come from the host.
        if (MatchmakingSystem.IsJoiningClient)
        {
            enabled = false;
        }

        isInteractable = enabled;

        // Toggles the match settings scripts on and off
        foreach (Setting setting in matchSettingScripts)
        {
            setting.ToggleInteractability(isInteractable);
        }

        matchPresetSetting.interactable = isInteractable;

        // Toggles the mutator settings scripts on and off
        foreach (MutatorSettings setting in mutatorSettingScripts)
        {
            setting.ToggleInteractability(isInteractable);
        }

        mutatorPresetSetting.interactable = isInteractable;
    } // ToggleInteractabilityOfAllSettings() 

    /// <summary>
    /// Flips the current state. It is used as the no-argument event handler for match start or
    /// ready, so each event toggles the lock.
    /// </summary>
    private static void ToggleInteractabilityOfAllSettings()
    {
        ToggleInteractabilityOfAllSettings(!isInteractable);
    } // ToggleInteractabilityOfAllSettings()

    /// <summary>
    /// This function resets the save states of each time whenever the selected values of any setting is changed. This ensures that users can't backout of the settings menu
    /// without playing for their changes to take effect.
    /// </summary>
    private static void SettingsChanged()
    {
        // Marks a change only after a save has happened. Before the first save, the flags are
        // already true.
        if (GameSettingsSaved)
        {
            GameSettingsChangedSinceSave = true;
        }

        if (MutatorSettingsSaved)
        {
            MutatorSettingsChangedSinceSave = true;
        }
    } // SettingsChanged()

    /// <summary>
    /// This function saves the selected values of each game setting in the game settings array, thus making them globally accessible.
    /// </summary>
    private void SaveGameSettings()
    {
        // Joining clients never save locally. Their arrays are replaced only by the host's RPCs.
        if (MatchmakingSystem.IsJoiningClient)
        {
            return;
        }

        FindComponents();
        
        foreach (Setting setting in matchSettingScripts)
        {
            // Slot assignment uses the enum value, so duplicate names overwrite each other and
            // missing names keep the previous data.
            gameSettings[(int)setting.Data.name] = setting.Data;
        }

        GameSettingsSaved = true;

        // Broadcasts only when something changed since the last save, which avoids resending
        // identical settings on every ready-up.
        if (MatchmakingSystem.IsHostClient && GameSettingsChangedSinceSave)
        {
            UpdateGameSettingsJoiningClientRpc(gameSettings);
        }

        GameSettingsChangedSinceSave = false;
    } // SaveGameSettings()

    /// <summary>
    /// This function saves the selected values of each mutator setting in the mutator settings array, thus making them globally accessible.
    /// </summary>
    private void SaveAllMutatorSettings()
    {
        if (MatchmakingSystem.IsJoiningClient)
        {
            return;
        }

        FindComponents();

        foreach (MutatorSettings mutatorScript in mutatorSettingScripts)
        {
            mutatorSettings[(int)mutatorScript.Settings.mutatorType] = mutatorScript.Settings;
        }

        MutatorSettingsSaved = true;

        if (MatchmakingSystem.IsHostClient && MutatorSettingsChangedSinceSave)
        {
            UpdateMutatorSettingsJoiningClientRpc(mutatorSettings);
        }

        MutatorSettingsChangedSinceSave = false;
    } // SaveAllMutatorSettings()

    /// <summary>
    /// This RPC is sent by the host to every client when playing an online match so that their selected game settings match those in their game lobby's metadata.
    /// </summary>
    /// <param name="updatedSettings"> The newly saved game settings of the host. </param>
    [ClientRpc]
    private void UpdateGameSettingsJoiningClientRpc(Setting.SettingData[] updatedSettings)
    {
        // The host runs ClientRpcs too, so it skips this to avoid reassigning its own data.
        if (MatchmakingSystem.IsHostClient)
        {
            return;
        }

        // The received array replaces the static reference, so the array length follows whatever
        // the host sent.
        gameSettings = updatedSettings;

        GameSettingsSaved = true;

        if (GameSettingsSaved)
        {
            GameSettingsChangedSinceSave = true;
        }

        // Listeners run while the changed flag is true. Afterwards the flag is cleared so that
        // this client does not rebroadcast.
        receivedSettingsChangedRPCEvent?.Invoke();

        // We don't want to commit changes to the host client's lobby because they already have those changes.
        GameSettingsChangedSinceSave = false;
    } // UpdateGameSettingsJoiningClientRpc()

    /// <summary>
    /// This RPC is sent by the host to every client when playing an online match so that their selected mutator settings match those in their game lobby's metadata.
    /// </summary>
    /// <param name="updatedSettings"> The newly saved mutator settings of the host. </param>
    [ClientRpc]
    private void UpdateMutatorSettingsJoiningClientRpc(MutatorSettings.SettingsData[] updatedSettings)
    {
        if (MatchmakingSystem.IsHostClient)
        {
            return;
        }

        mutatorSettings = updatedSettings;

        MutatorSettingsSaved = true;

        if (MutatorSettingsSaved)
        {
            MutatorSettingsChangedSinceSave = true;
        }

        receivedSettingsChangedRPCEvent?.Invoke();

        // We don't want to commit changes to the host client's lobby because they already have those changes.
        MutatorSettingsChangedSinceSave = false;
    } // UpdateMutatorSettingsJoiningClientRpc()
    /// <summary>
    /// Sends the full current settings to each newly connected client other than this player.
    /// </summary>
    private void ClientConnected(ulong connectedClientID)
    {
        FindComponents();

        // Ignores this player's own connection, since it already has the settings.
        if (!MatchmakingSystem.IsOnline || connectedClientID == matchmakingSystem.PlayerNetworkId)
        {
            return;
        }

        UpdateGameSettingsJoiningClientRpc(gameSettings);
        UpdateMutatorSettingsJoiningClientRpc(mutatorSettings);
    }
} // MatchSettings
