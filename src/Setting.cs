/*
 * Binds one settings-menu control (a toggle, slider or dropdown found among the object's children)
 * to a SettingData record. User changes go through SaveSettingValue, which copies the control's
 * position into the record and fires two static events. PresetChanged pushes a preset's stored
 * values onto the control, and UpdateUI applies received settings without firing the control's
 * change callbacks. A setting counts as a game or a mutator setting by comparing its SettingNames
 * value with the length of MatchSettings.GameSettings, so the enum order must follow that layout.
 * Online, only the host or an offline player gets an editable control.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Linq;
using TMPro;
using Unity.Netcode;

public class Setting : MonoBehaviour
{
    // Used to determine how data should be shown to the user
    [Tooltip("Controls what format will be used when displaying the setting's value e.g. number:\"1\", string:\"One\".")]
    [SerializeField]
    private SettingFormats displayFormat;

    public enum SettingFormats
    {
        Number,
        String
    }

    // Used to identify which settings are relavant to which panels to make for easy enabling/disabling
    [System.Serializable]
    public enum SettingNames
    {
        MatchPreset,
        GridSize,
        ScoreToWin,
        MaximumTurns,
        MutatorPreset,
        FloatingBlocks,
        BridgeGap,
        Bomb,
        Gravity,
        Fling,
        Count
    }

    // Used to determine how the setting will be handled
    [System.Serializable]
    public enum SettingTypes
    {
        Toggle,
        Slider,
        Dropdown
    }

    // Stores all of the settings's data
    [System.Serializable]
    public struct SettingData : INetworkSerializable
    {
        [Tooltip("The name used to identify the setting in its menu.")]
        public SettingNames name;
        [Tooltip("The type of setting that the player will be interacting with.")]
        public SettingTypes type;

        /// <summary>
        /// rawValue is the control's own position (toggle 0 or 1, slider step, dropdown item).
        /// value matches it unless UpdateSliderText maps a slider step through numberValues.
        /// </summary>
        [HideInInspector]
        public int value;
        [HideInInspector]
        public int rawValue;

        // Constructor
        public SettingData(SettingNames name, SettingTypes type, int value, int rawValue)
        {
            this.name = name;
            this.type = type;
            this.value = value;
            this.rawValue = rawValue;
        }

        // Serialise methods
        public void NetworkSerialize<T>(BufferSerializer<T> bufferSerializer) where T : IReaderWriter
        {
            // Reading and writing both run these four calls, so the field order here is the wire
            // format.
            bufferSerializer.SerializeValue(ref name);
            bufferSerializer.SerializeValue(ref type);
            bufferSerializer.SerializeValue(ref value);
            bufferSerializer.SerializeValue(ref rawValue);
        }
    }

    [SerializeField]
    private SettingData setting = new();
    public SettingData Data { get { return setting; } private set { } }

    [SerializeField]
    [Tooltip("The text element that will show the slider's value. If this setting isn't a slider then ignore this field.")]
    private TextMeshProUGUI sliderValueText = null;

    [SerializeField]
    [Tooltip("This text will be added onto the end of the slider's value text. If this setting isn't a slider then ignore this field.")]
    private string textAffix = "";

    [SerializeField]
    [Tooltip("The setting's range of options in a number format. Leave empty if the setting gets its value from elsewhere.")]
    private int[] numberValues = null;

    [SerializeField]
    [Tooltip("The setting's range of options in a text format. Leave empty if the setting gets its value from elsewhere.")]
    private string[] stringValues = null;

    /// <summary>
    /// Static, so only the first Setting to run Start triggers SaveAllSettings for the whole menu.
    /// </summary>
    private static bool settingsSaved = false;
    /// <summary>
    /// Also static, so a listener added through any instance fires whenever any Setting saves, just
    /// like anySettingChanged.
    /// </summary>
    private static UnityEvent settingChanged = new UnityEvent();
    private static UnityEvent anySettingChanged = new UnityEvent();

    // Methods
    public static void SubscribeToAnySettingChangedEvent(UnityAction callback)
    {
        anySettingChanged.AddListener(callback);
    }

    public static void UnsubscribeFromAnySettingChangedEvent(UnityAction callback)
    {
        anySettingChanged.RemoveListener(callback);
    }

    public void SubscribeToSettingChangedEvent(UnityAction callback)
    {
        settingChanged.AddListener(callback);
    }

    public void ToggleInteractability(bool interactable)
    {
        Selectable control = GetControl();

        if (control)
        {
            control.interactable = interactable;
        }
    }

    // Change the value of the setting
    public void SaveSettingValue()
    {
        switch (setting.type)
        {
            case SettingTypes.Toggle:
                Toggle toggle = GetControl() as Toggle;
                setting.value = toggle.isOn ? 1 : 0;
                setting.rawValue = toggle.isOn ? 1 : 0;
                break;

            case SettingTypes.Slider:
                Slider slider = GetControl() as Slider;
                // The slider value is truncated to an int. UpdateSliderText may then replace value
                // with a mapped number, while rawValue keeps the step.
                setting.value = (int)slider.value;
                setting.rawValue = (int)slider.value;

                UpdateSliderText();
                break;

            case SettingTypes.Dropdown:
                TMP_Dropdown dropdown = GetControl() as TMP_Dropdown;
                setting.value = dropdown.value;
                setting.rawValue = dropdown.value;
                break;

            // An unrecognised type returns early, so no subscriber is told.
            default:
                return;
        }

        // Inform all subscribers that this setting has been changed
        settingChanged?.Invoke();
        anySettingChanged?.Invoke();
    }

    // New preset was selected
    public void PresetChanged()
    {
        // If it is a main setting use it otherwise it is a mutator setting
        var GameSettingsValue = from gameSetting in MatchSettings.GameSettings
                         where gameSetting.name == setting.name
                         select gameSetting;

        // A name found in MatchSettings.GameSettings reads the preset's gameSettingsIndexes. Any
        // other name is a mutator, whose slot is its enum value minus the game setting count.
        bool checkGameSetting = GameSettingsValue.Count() > 0;

        int rawValue = 0;

        if (checkGameSetting)
        {
            rawValue = MatchSettings.SelectedGameSettingsPreset.gameSettingsIndexes[(int)setting.name];
        }
        else
        {
            rawValue = MatchSettings.SelectedMutatorSettingsPreset.mutatorSettings[(int)setting.name - MatchSettings.GameSettings.Length].rawValue;
        }

        // Change the toggle's on off state
        switch (setting.type)
        {
            case SettingTypes.Toggle:
                if (!checkGameSetting)
                {
                    // Mutator toggles follow the preset's enabled flag instead of its rawValue.
                    rawValue = MatchSettings.SelectedMutatorSettingsPreset.mutatorSettings[(int)setting.name - MatchSettings.GameSettings.Length].enabled ? 1 : 0;
                }

                Toggle toggle = GetControl() as Toggle;
                toggle.isOn = rawValue == 0 ? false : true;

                break;

            case SettingTypes.Slider:
                Slider slider = GetControl() as Slider;
                slider.value = rawValue;
                break;

            case SettingTypes.Dropdown:
                TMP_Dropdown dropdown = GetControl() as TMP_Dropdown;
                dropdown.value = rawValue;
                break;
        }
    }

    private void Awake()
    {
        MatchSettings.SubscribeToReceivedSettingsChangedRPCEvent(UpdateUI);
        // Saving once in Awake puts the control's starting position into Data before other objects
        // read it, and fires the change events.
        SaveSettingValue();
    }

    private void OnDestroy()
    {
        // Static events keep their listeners, so removing UpdateUI here stops callbacks into a
        // destroyed object.
        MatchSettings.UnsubscribeFromReceivedSettingsChangedRPCEvent(UpdateUI);
    }

    private void Start()
    {
        if (settingsSaved == false)
        {
            MatchSettings.Singleton.SaveAllSettings();
            settingsSaved = true;
        }
    }

    private void OnEnable()
    {
        // The only time settings should be toggled because of online are when they are player movement setting
        // As player movement settings are different to game settings we don't need to worry about overlapping settings.
        if (!MatchmakingSystem.IsOnline || MatchmakingSystem.IsHostClient)
        {
            // Offline players and the host can edit, and a joining client is locked out. Any other
            // online state leaves the control as it was.
            ToggleInteractability(true);
        }
        else if (MatchmakingSystem.IsJoiningClient)
        {
            ToggleInteractability(false);
        }
    }

    // Return the setting's control component
    private Selectable GetControl()
    {
        // Returns the first child component of the kind the type names, or null for an unhandled
        // type.
        switch (setting.type)
        {
            case SettingTypes.Toggle:
                return GetComponentInChildren<Toggle>();

            case SettingTypes.Slider:
                return GetComponentInChildren<Slider>();

            case SettingTypes.Dropdown:
                return GetComponentInChildren<TMP_Dropdown>();

            default:
                return null;
        }
    }

    private void UpdateUI()
    {
        int rawValue = 0;
        bool settingsAreInSync = false;

        // Check if the setting is a game setting
        if ((int)setting.name < MatchSettings.GameSettings.Length)
        {
            // Check if the game settings are in sync
            if (MatchSettings.GameSettingsSaved && MatchSettings.GameSettingsChangedSinceSave)
            {
                // Game settings apply only once saved and changed since that save; the control
                // then takes the stored rawValue.
                rawValue = MatchSettings.GameSettings[(int)setting.name].rawValue;
                settingsAreInSync = true;
            }
        }
        else
        {
            // Check if the mutator settings are in sync
            if (MatchSettings.MutatorSettingsSaved && MatchSettings.MutatorSettingsChangedSinceSave && setting.type != SettingTypes.Dropdown)
            {
                // For mutators, MutatorSettings is indexed by the enum value minus the game
                // setting count minus one, then the entry at the setting type's position is taken.
                // Dropdown mutators are never synced.
                rawValue = MatchSettings.MutatorSettings[(int)setting.name - MatchSettings.GameSettings.Length - 1].mutatorSettings[(int)setting.type].rawValue;
                settingsAreInSync = true;
            }
        }

        // Unsynced settings keep what they show.
        if (!settingsAreInSync) { return; }

        switch (setting.type)
        {
            case SettingTypes.Toggle:
                Toggle toggle = GetControl() as Toggle;
                // The WithoutNotify setters move the control without firing its change callbacks,
                // so applying received values does not run the control's own change handlers.
                toggle.SetIsOnWithoutNotify(rawValue == 0 ? false : true);
                break;

            case SettingTypes.Slider:
                Slider slider = GetControl() as Slider;
                slider.SetValueWithoutNotify(rawValue);

                UpdateSliderText();
                break;

            case SettingTypes.Dropdown:
                if ((int)setting.name >= MatchSettings.GameSettings.Length) { break; }

                TMP_Dropdown dropdown = GetControl() as TMP_Dropdown;
                dropdown.SetValueWithoutNotify(rawValue);
                break;

        }
    }

    // Updates the value text based on the the format 
    private void UpdateSliderText()
    {
        // Looks the slider up directly and returns unless this is a slider setting with a value
        // text assigned.
        Slider slider = GetComponentInChildren<Slider>();

        if (!(slider && sliderValueText) || setting.type != SettingTypes.Slider) { return; }

        switch (displayFormat)
        {
            case SettingFormats.Number:

                // Number format example: numberValues {10, 20}, stringValues {"Short", "Long"},
                // affix " pts" and slider step 1 give value 20 and the text "20 pts (Long)". With
                // empty numberValues, the step itself is shown.
                if (numberValues.Length != 0)
                {
                    // Both arrays are indexed by the slider step, so when non-empty each needs an
                    // entry at every index the slider can reach.
                    setting.value = numberValues[(int)slider.value];
                }
                else
                {
                    setting.value = ((int)slider.value);
                }

                sliderValueText.text = setting.value.ToString() + textAffix;

                if (stringValues.Length != 0)
                {
                    sliderValueText.text += " (" + stringValues[(int)slider.value] + ")";
                }

                break;

            case SettingFormats.String:
                // String format with the same arrays gives "Long pts (20)": the label first, then
                // the mapped number in brackets, and value becomes 20.
                setting.value = (int)slider.value;

                if (stringValues.Length != 0)
                {
                    sliderValueText.text = stringValues[(int)slider.value] + textAffix;
                }
                else
                {
                    sliderValueText.text = setting.value.ToString() + textAffix;
                }

                if (numberValues.Length != 0)
                {
                    setting.value = numberValues[(int)slider.value];
                    sliderValueText.text = stringValues[(int)slider.value] + textAffix + string.Format(" ({0})", setting.value);
                }


                break;
        }
    }
}
