using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spawns floating blocks on random unoccupied tiles in the grid.
/// </summary>
public class FloatingBlocksMutator : Mutator, Mutator.IMutatorSlider
{
    #region Inherited Variables
    /// <summary>
    /// Empty setters keep the interface satisfied while the backing fields stay owned by this
    /// class.
    /// </summary>
    public Slider Slider { get { return spawnPercentageSlider; } set {} }

    public TextMeshProUGUI SliderText { get { return sliderText; } set {} }

    public string SliderTextSuffix { get { return sliderTextSuffix; } set {} }
    #endregion

    /// <summary>
    /// Stores the current spawn percentage of this mutator.
    /// </summary>
    private float currentSpawnPercentage = 0;

    /// <summary>
    /// Stays true until the grid's spawn animation has finished, so blocks never spawn onto tiles
    /// that are still animating in.
    /// </summary>
    private bool delaySpawningCounters = true;

    /// <summary>
    /// The prefab that should be spawned.
    /// </summary>
    [SerializeField]
    private GameObject floatingBlockPrefab = null;

    /// <summary>
    /// Determines what percentage of the grid should be occupied by floating blocks.
    /// </summary>
    [SerializeField]
    private Slider spawnPercentageSlider = null;

    /// <summary>
    /// The text element that displays the value of the spawnPercentageSlider.
    /// </summary>
    private TextMeshProUGUI sliderText = null;

    /// <summary>
    /// The suffix for the text element that displays the value of the spawnPercentageSlider.
    /// </summary>
    [SerializeField]
    private string sliderTextSuffix = "%";

    /// <summary>
    /// (Sets)/Resets the mutator back to its default state.
    /// If playing online, this should only be called by the host if they're currently active.
    /// </summary>
    public override void ResetMutator()
    {
        if (MatchmakingSystem.IsJoiningClient) return;

        RegenerateCounters();
    }

    /// <summary>
    /// Spawns predetermined percentage of random counters on the grid.
    /// </summary>
    public override void GenerateCounters()
    {
        if (!isEnabled || MatchmakingSystem.IsJoiningClient || delaySpawningCounters) return;

        base.GenerateCounters();

        int tilesCount = 0;
        // Truncated toward zero, for example 9 tiles at 50 percent gives 4.
        int numTilesToBeOccupied = (int)(gameManager.Tiles.Length * (currentSpawnPercentage / 100f));

        int freeTilesCount = System.Array.FindAll(gameManager.Tiles, tile => !tile.AssignedCounter).Length;

        // Loops until numTilesToBeOccupied blocks are spawned, for example 4 blocks for a target
        // of 4, or until the free tiles run out. Picks that land on occupied tiles are retried.
        while (tilesCount < numTilesToBeOccupied && tilesCount < freeTilesCount)
        {
            // get a random index
            int tileIndex = Random.Range(0, gameManager.Tiles.Length);

            // make sure it's not already occupied
            if (gameManager.Tiles[tileIndex].AssignedCounter) continue;

            // spawn counter (spawns it there)
            Counter.Spawn(floatingBlockPrefab, tileIndex, Quaternion.identity);

            tilesCount++;
        }
    }

    /// <summary>
    /// Clears existing counters and regenerates new ones based on the current settings for this mutator.
    /// This will not regenerate counters while spawning is delayed until after the initial tile spawning animation.
    /// </summary>
    public override void RegenerateCounters()
    {
        if (delaySpawningCounters) return;

        base.RegenerateCounters();
    }

    /// <summary>
    /// Reads the spawnPercentage value to determine how many counters to spawn on predetermined percentage of random counters on the grid.
    /// </summary>
    public void SetSpawnPercentage()
    {
        currentSpawnPercentage = spawnPercentageSlider.value;
        // The label shows the value truncated to a whole number with the suffix, for example
        // "40%".
        sliderText.text = ((int)currentSpawnPercentage) + sliderTextSuffix;
    }

    #region Methods

    #region Unity methods
    protected override void Awake()
    {
        base.Awake();

        // Starts locked; the setting is only read here and in LoadMutatorSettings.
        spawnPercentageSlider.interactable = false;
        // The label is found as a sibling of the slider under the same parent.
        sliderText = spawnPercentageSlider.transform.parent.GetComponentInChildren<TextMeshProUGUI>();
        SetSpawnPercentage();

        TileGrid tileGrid = FindAnyObjectByType<TileGrid>();
        // Without a grid in the scene, spawning stays delayed and no blocks are ever generated.
        if (!tileGrid) return;

        // we do this so that the animation is finished before starting counter spawning
        tileGrid.SpawnAnimationFinishedEvent.AddListener(SpawnCounters);
    }

    /// <summary>
    /// Initializes required fields as well as any other initialization that must be done before this script executes.
    /// </summary>
    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }
    #endregion

    /// <summary>
    /// Loads this mutator's settings from the match settings. 
    /// </summary>
    protected override bool LoadMutatorSettings()
    {
        bool success = base.LoadMutatorSettings();
        if (!success) return false; // no settings to load or error

        Setting.SettingData mutatorSetting = new();

        // get the slider value
        for (int i = 0; i < MatchSettings.MutatorSettings[(int)mutatorType].mutatorSettings.Length; i++)
        {
            mutatorSetting = MatchSettings.MutatorSettings[(int)mutatorType].mutatorSettings[i];

            if (mutatorSetting.type != Setting.SettingTypes.Slider) continue;

            // decides if the spawn percentage defaults to the min or max
            if (mutatorSetting.value < spawnPercentageSlider.minValue)
            {
                // Stored values outside the slider range are clamped to its nearest end before
                // being applied.
                mutatorSetting.value = (int)spawnPercentageSlider.minValue;
            }
            else if (mutatorSetting.value > spawnPercentageSlider.maxValue)
            {
                mutatorSetting.value = (int)spawnPercentageSlider.maxValue;
            }

            spawnPercentageSlider.value = mutatorSetting.value;

            // Only the first slider entry is applied.
            success = true;
            break;
        }

        return success;
    }

    /// <summary>
    /// Enables this mutator.
    /// </summary>
    protected override bool Enable()
    {
        if (!base.Enable()) return false; // already enabled or game is over

        // Before the spawn animation has finished, SpawnCounters generates the blocks instead.
        if (!delaySpawningCounters)
        {
            GenerateCounters();
        }

        return true;
    }

    /// <summary>
    /// Disables this mutator.
    /// </summary>
    protected override bool Disable()
    {
        if (!base.Disable()) return false; // already disabled or game is over

        ClearCounters();

        return true;
    }

    /// <summary>
    /// If this mutator is enabled, spawn the counters.
    /// </summary>
    private void SpawnCounters()
    {
        // Cleared before generating, because GenerateCounters returns early while spawning is
        // delayed.
        delaySpawningCounters = false;

        if (IsEnabled)
        {
            GenerateCounters();
        }
    }

    #endregion
}
