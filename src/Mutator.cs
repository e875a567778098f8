using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;

/// <summary>
/// Encapsulates shared logic among the mutator types but can also be used to create a new type of mutator.
/// </summary>
public abstract class Mutator : NetworkBehaviour
{
    #region Interfaces

    /// <summary>
    /// Enforces a common interface for Mutators with sliders.
    /// </summary>
    public interface IMutatorSlider
    {
        Slider Slider { get; set; }

        TMPro.TextMeshProUGUI SliderText { get; set; }

        string SliderTextSuffix { get; set; }
    }

    #endregion

    #region Enums

    /// <summary>
    /// Represents all of the possible mutator types.
    /// </summary>
    public enum MutatorTypes
    {
        /// <summary>
        /// The numeric values index MatchSettings.MutatorSettings, so entries must not be
        /// reordered.
        /// </summary>
        FloatingBlocks,
        BridgeGap,
        Bomb,
        Gravity,
        Fling,
        /// <summary>
        /// Marks the number of entries and is not a real mutator.
        /// </summary>
        Count
    }
    #endregion

    /// <summary>
    /// Determines whether or not this mutator has been activated.
    /// </summary>
    protected bool isEnabled = false;

    /// <summary>
    /// The name of the mutator.
    /// </summary>
    [SerializeField, Tooltip("The name of the mutator.")]
    protected string mutatorName = null;

    /// <summary>
    /// Determines the type of mutator this should behave as.
    /// </summary>
    [SerializeField, Tooltip("The type of mutator this should behave as.")]
    protected MutatorTypes mutatorType = MutatorTypes.FloatingBlocks;

    /// <summary>
    /// Determines which tag this mutator's spawned counter uses.
    /// Used for clearing counters that are of the same prefab.
    /// </summary>
    [SerializeField, Tooltip("The name of the tag applied to the counters that are spawned by this mutator. Leave empty if it's not applicable.")]
    protected string counterTag = null;

    /// <summary>
    /// Determines which button to assign on click listeners to.
    /// </summary>
    [SerializeField, Tooltip("The button that enables/disables this mutator.")]
    protected Button toggleMutatorButton = null;

    /// <summary>
    /// Determines which sprite to display in the mutator selection menu when active.
    /// </summary>
    [SerializeField, Tooltip("A unique sprite that represents this mutator.")]
    protected Sprite icon = null;

    /// <summary>
    /// The sprite that should be displayed on the tile.
    /// </summary>
    [SerializeField, Tooltip("The sprite that's used for a tile.")]
    protected Sprite tileSprite = null;

    /// <summary>
    /// The sprite that's used as a checkmark
    /// </summary>
    [SerializeField, Tooltip("The sprite that's used as a checkmark")]
    protected Sprite tickSprite = null;

    protected GameManager gameManager = null;

    protected MutatorManager mutatorManager = null;

    #region Methods

    #region Unity methods

    /// <summary>
    /// Initializes required fields.
    /// </summary>
    protected virtual void Awake()
    {
        toggleMutatorButton.interactable = false;
        // Every subclass relies on these references being set here, so overrides must call
        // base.Awake.
        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
        mutatorManager = GameObject.FindGameObjectWithTag("Mutator Manager").GetComponent<MutatorManager>();
    }

    /// <summary>
    /// Initializes required fields as well as any other initialization that must be done before this script executes.
    /// </summary>
    protected virtual void Start()
    {
        LoadMutatorSettings();
    }

    protected virtual void Update()
    {
    }
    #endregion

    #region Data accessors

    /// <summary>
    /// Getter for isEnabled.
    /// </summary>
    /// <returns>isEnabled</returns>
    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }

        protected set
        {
            isEnabled = value;
        }
    }

    /// <summary>
    /// Getter for mutatorName.
    /// </summary>
    /// <returns>mutatorName</returns>
    public string Name
    {
        get
        {
            return mutatorName;
        }

        protected set
        {
            mutatorName = value;
        }
    }

    /// <summary>
    /// Getter for icon.
    /// </summary>
    /// <returns>icon</returns>
    public Sprite Icon
    {
        get
        {
            return icon;
        }

        protected set
        {
            icon = value;
        }
    }

    #endregion

    /// <summary>
    /// Spawns counters.
    /// If playing online, this should only be called by the host if they're currently active.
    /// </summary>
    public virtual void GenerateCounters() {}

    /// <summary>
    /// Clears counters and spawns new ones.
    /// Used for setting changed events among other occasions.
    /// If playing online, this should only be called by the host if they're currently active.
    /// </summary>
    public virtual void RegenerateCounters()
    {
        ClearCounters();
        GenerateCounters();
    }

    /// <summary>
    /// (Sets)/Resets the mutator back to its default state.
    /// If playing online, this should only be called by the host if they're currently active.
    /// </summary>
    public abstract void ResetMutator();

    /// <summary>
    /// Toggles the IsEnabled state for this mutator.
    /// </summary>
    public void OnToggleActiveState()
    {
        if (!MatchmakingSystem.IsOnline)
        {
            ToggleActiveState();
        }
        else if (MatchmakingSystem.IsHostClient)
        {
            // The host broadcasts the toggle, and the same RPC also toggles the host's own state.
            ToggleActiveStateClientRpc();
        }
        else if (MatchmakingSystem.IsJoiningClient)
        {
            // A joining client asks the server, which then broadcasts the toggle to every client,
            // including this one.
            ToggleActiveStateServerRpc();
        }
    }

    /// <summary>
    /// Enables this mutator.
    /// </summary>
    protected virtual bool Enable()
    {
        // Once the game is over, the state is left as it is and false tells overrides to skip
        // their own work.
        if (gameManager.GameOver) return false;

        IsEnabled = true;
        toggleMutatorButton.image.sprite = tickSprite;

        return true;
    }

    /// <summary>
    /// Disables this mutator.
    /// </summary>
    protected virtual bool Disable()
    {
        if (gameManager.GameOver) return false;

        IsEnabled = false;
        toggleMutatorButton.image.sprite = tileSprite;

        return true;
    }

    /// <summary>
    /// Clears all counter's that this mutator has spawned.
    /// </summary>
    protected void ClearCounters()
    {
        // Only the host or a local game destroys counters.
        if (MatchmakingSystem.IsJoiningClient) return;

        foreach (var tile in gameManager.Tiles)
        {
            // Counters are matched by tag alone, so any other counters sharing this tag are
            // cleared as well.
            if (tile.AssignedCounter && tile.AssignedCounter.CompareTag(counterTag))
            {
                Destroy(tile.AssignedCounter.gameObject);
            }
        }

        gameManager.UpdateTileStates();
    }

    /// <summary>
    /// Loads the settings from the MatchSettings class.
    /// </summary>
    protected virtual bool LoadMutatorSettings()
    {
        // The array is indexed by mutatorType below, so it must hold an entry for every type.
        if (!MatchSettings.MutatorSettingsSaved || MatchSettings.MutatorSettings.Length == 0) return false; // no settings to load

        bool success = false;

        foreach (var mutatorSetting in MatchSettings.MutatorSettings[(int)mutatorType].mutatorSettings)
        {
            // check the value of the toggle that enables this mutator
            if (mutatorSetting.type == Setting.SettingTypes.Toggle && mutatorSetting.value != 0)
            {
                // A non-zero toggle value enables the mutator. A zero value leaves it as it is and
                // returns false, which makes subclass loaders skip their slider settings.
                Enable();
                success = true;
                break;
            }
        }

        return success;
    }

    /// <summary>
    /// Toggles the IsEnabled state for this mutator.
    /// </summary>
    protected virtual void ToggleActiveState()
    {
        if (!isEnabled)
        {
            Enable();
        }
        else
        {
            Disable();
        }
    }
    #endregion

    #region RPCs

    /// <summary>
    /// Informs all clients of which value mutator's active state to set.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    protected void ToggleActiveStateServerRpc()
    {
        ToggleActiveStateClientRpc();
    }

    /// <summary>
    /// Toggles all the clients' mutator's active state.
    /// </summary>
    [ClientRpc]
    protected void ToggleActiveStateClientRpc()
    {
        ToggleActiveState();
    }

    #endregion
}
