using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spawns a counter that has normal physics on the Y axis and determines if a counter can land on top of another counter.
/// </summary>
public class GravityMutator : Mutator, Mutator.IMutatorSlider
{
    #region Nested Types

    /// <summary>
    /// Determines how strong gravity is for the counter spawned by this mutator.
    /// </summary>
    public enum GravityStrengths
    {
        /// <summary>
        /// The numeric values are compared against counter strengths in
        /// FlingMutator.IsPlacementValid, so their order matters.
        /// </summary>
        Weak = 0,
        Strong = 1
    }

    #endregion

    #region Inherited Variables
    public Slider Slider { get { return gravityStrengthSlider; } set {} }

    public TextMeshProUGUI SliderText { get { return sliderText; } set {} }

    public string SliderTextSuffix { get { return sliderTextSuffix; } set {} }

    #endregion

    /// <summary>
    /// Determines if the counter spawned by this mutator can land on counters spawned by this mutator, or only counters spawned by the floating blocks mutator.
    /// </summary>
    public GravityStrengths GravityStrength { get; private set; } = GravityStrengths.Weak;

    /// <summary>
    /// Determines how strong gravity is for the counter spawned by this mutator.
    /// </summary>
    [SerializeField]
    private Slider gravityStrengthSlider = null;

    /// <summary>
    /// The text element that displays the value of the gravityStrengthSlider.
    /// </summary>
    private TextMeshProUGUI sliderText = null;

    /// <summary>
    /// The suffix for the text element that displays the value of the gravityStrengthSlider.
    /// </summary>
    private string sliderTextSuffix = "";

    /// <summary>
    /// (Sets)/Resets the mutator back to its default state.
    /// </summary>
    public override void ResetMutator()
    {
    }

    /// <summary>
    /// Sets how strong gravity should be when the counter is spawned.
    /// Weak allows it to land on counters that are spawned by this mutator, 
    /// Strong allows it to only land on counters that are spawned by the Floating Blocks mutator or Fling power up.
    /// </summary>
    public void SetGravityStrength()
    {
        // based on slider value
        switch ((int)gravityStrengthSlider.value)
        {
            // Slider values are truncated to int, and any value other than 1 maps to Weak.
            case 0:
                GravityStrength = GravityStrengths.Weak;
                break;
            case 1:
                GravityStrength = GravityStrengths.Strong;
                break;
            default:
                GravityStrength = GravityStrengths.Weak;
                break;
        }

        sliderText.text = GravityStrength.ToString() + sliderTextSuffix;

        // Tile states depend on the gravity strength, so they are refreshed right after it
        // changes.
        gameManager.UpdateTileStates();
    }

    #region Methods

    #region Unity methods

    /// <summary>
    /// Initializes required fields.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        gravityStrengthSlider.interactable = false;
        sliderText = gravityStrengthSlider.transform.parent.GetComponentInChildren<TextMeshProUGUI>();
    }

    /// <summary>
    /// Initializes required fields as well as any other initialization that must be done before this script executes.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        // Runs after base.Start has loaded the saved slider value, so the loaded strength is the
        // one applied.
        SetGravityStrength();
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

        // get the slider values
        for (int i = 0; i < MatchSettings.MutatorSettings[(int)mutatorType].mutatorSettings.Length; i++)
        {
            mutatorSetting = MatchSettings.MutatorSettings[(int)mutatorType].mutatorSettings[i];

            if (mutatorSetting.type != Setting.SettingTypes.Slider) continue;

            // decides if the gravity strength defaults to the min or max
            if (mutatorSetting.value < gravityStrengthSlider.minValue)
            {
                mutatorSetting.value = (int)gravityStrengthSlider.minValue;
            }
            else if (mutatorSetting.value > gravityStrengthSlider.maxValue)
            {
                mutatorSetting.value = (int)gravityStrengthSlider.maxValue;
            }

            gravityStrengthSlider.value = mutatorSetting.value;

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

        return true;
    }

    /// <summary>
    /// Disables this mutator.
    /// </summary>
    protected override bool Disable()
    {
        if (!base.Disable()) return false; // already disabled or game is over

        return true;
    }
    #endregion
}
