/*
 * Keeps the game's settings in static properties that any code can read, and stores them in
 * PlayerPrefs under fixed string keys. The static LoadGameSettings reads each key that exists,
 * applies the window mode and fires the shared settings event. A menu instance copies the static
 * values into its controls on Awake, the UI callbacks write control values back into the statics,
 * and Close saves everything and fires the same event. LoadGameSettings has to run before a menu
 * instance wakes for the controls to show stored values, because Awake reads the statics rather
 * than PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Handles the game settings menu screen, allowing settings to be saved/loaded with PlayerPrefs
/// Methods called by UI interactions are listed in the MENU UI INTERACTIONS section
/// </summary>
public class GameSettingsMenu : Menu {
#region Constants
   /// <summary>
   /// Renaming any key leaves the value saved under the old key unread, so that setting falls back
   /// to its default on the next load.
   /// </summary>
   private const string fullscreenKey = "Fullscreen";
   private const string sfxVolumeKey = "SFX Volume";
   private const string outlineSelectedTileKey = "Outline The Selected Tile";
   private const string selectedTileOutlineRedValueKey = "Outline Red Value";
   private const string selectedTileOutlineGreenValueKey = "Outline Green Value";
   private const string selectedTileOutlineBlueValueKey = "Outline Blue Value";
   private const string playerConfirmationPromptKey = "Show Player Confirmation Prompt";
#endregion

#region Public properties
   public static bool Fullscreen {get; private set;} = true;
   /// <summary>
   /// Stored as a fraction from 0 to 1, while the slider and its label work in percent: the default
   /// 0.5 shows as 50.
   /// </summary>
   public static float SFXVolume {get; set;} = 0.5f;
   public static bool SelectedTileOutlineEnabled {get; set;} = true;
   /// <summary>
   /// Backed by a field so that LoadGameSettings and the slider callbacks can assign single
   /// channels; a Vector4 is a struct, and setting .x through the property would not compile.
   /// </summary>
   public static Vector4 SelectedTileOutlineColour {
      get {
         return selectedTileOutlineColour;
      }
      set {
         selectedTileOutlineColour = value;
      }
   }
   public static bool ShowPlayerConfirmationPrompt {get; private set;} = true;
#endregion

   [SerializeField, Header("Graphics"), Tooltip("The toggle button that enables/disables fullscreen mode.")]
   private Toggle fullscreenToggle = null;

   [SerializeField, Header("Audio"), Tooltip("The slider that controls the volume for the game's sound effects.")]
   private Slider sfxVolumeSlider = null;
   [SerializeField, Tooltip("The text that shows the value of the SFX slider.")]
   private TextMeshProUGUI sfxVolumeText = null;

   [SerializeField, Header("Accessibility"), Tooltip("The toggle button that turns the selected tile's outline on/off.")]
   private Toggle outlineSelectedTileToggle = null;
   [SerializeField, Tooltip("The example image of the tile outline within the options menu.")]
   private Image outlineExampleImage = null;
   [SerializeField, Tooltip("The slider that sets the outline's red value.")]
   private Slider outlineRedValueSlider = null;
   [SerializeField, Tooltip("The text element that shows the value of the red value slider.")]
   private TextMeshProUGUI outlineRedValueText = null;
   [SerializeField, Tooltip("The slider that sets the outline's green value.")]
   private Slider outlineGreenValueSlider = null;
   [SerializeField, Tooltip("The text element that shows the value of the green value slider.")]
   private TextMeshProUGUI outlineGreenValueText = null;
   [SerializeField, Tooltip("The slider that sets the outline's blue value.")]
   private Slider outlineBlueValueSlider = null;
   [SerializeField, Tooltip("The text element that shows the value of the blue value slider.")]
   private TextMeshProUGUI outlineBlueValueText = null;

   [SerializeField, Tooltip("The toggle setting that controls showing the propmt for confirming/cancelling player actions.")]
   private Toggle playerConfirmationPromptToggle = null;

#region Private variables
   /// <summary>
   /// Opaque yellow as RGBA. Only x, y and z are edited and saved, so alpha stays 1.
   /// </summary>
   private static Vector4 selectedTileOutlineColour = new Vector4(1,1,0,1);

   /// <summary>
   /// Static, so listeners registered through any menu instance share one event and stay registered
   /// after that instance is gone.
   /// </summary>
   private static UnityEvent settingsSavedEvent = new UnityEvent();
#endregion

#region Menu boilerplate
   public override void Close() {
      // Saving before the base close means every way of closing the menu stores the settings and
      // notifies listeners.
      SaveSettings();
      base.Close();
   }
#endregion

   /// <summary>
   /// Attempts to load saved game settings from PlayerPrefs, using default values for settings that aren't present
   /// Reference repository: https://docs.unity3d.com/ScriptReference/PlayerPrefs.html
   /// </summary>
   public static void LoadGameSettings() {
      if(PlayerPrefs.HasKey(fullscreenKey)) {
         // Any nonzero int counts as true, which matches the 1 or 0 that SaveSettings writes.
         Fullscreen = PlayerPrefs.GetInt(fullscreenKey) != 0 ? true : false;
      }
      // Runs even when the key is missing, so a first launch applies the default of exclusive
      // fullscreen.
      ChangeWindowMode();
      if(PlayerPrefs.HasKey(sfxVolumeKey)) {
         SFXVolume = PlayerPrefs.GetFloat(sfxVolumeKey);
      }
      if(PlayerPrefs.HasKey(outlineSelectedTileKey)) {
         SelectedTileOutlineEnabled = PlayerPrefs.GetInt(outlineSelectedTileKey) != 0 ? true : false;
      }
      if(PlayerPrefs.HasKey(selectedTileOutlineRedValueKey)) {
         selectedTileOutlineColour.x = PlayerPrefs.GetFloat(selectedTileOutlineRedValueKey);
      }
      if(PlayerPrefs.HasKey(selectedTileOutlineGreenValueKey)) {
         selectedTileOutlineColour.y = PlayerPrefs.GetFloat(selectedTileOutlineGreenValueKey);
      }
      if(PlayerPrefs.HasKey(selectedTileOutlineBlueValueKey)) {
         selectedTileOutlineColour.z = PlayerPrefs.GetFloat(selectedTileOutlineBlueValueKey);
      }
      if(PlayerPrefs.HasKey(playerConfirmationPromptKey)) {
         ShowPlayerConfirmationPrompt = PlayerPrefs.GetInt(playerConfirmationPromptKey) != 0 ? true : false;
      }
      // The event fires on both load and save, so listeners can treat it as "settings may have
      // changed".
      settingsSavedEvent?.Invoke(); //fire an event informing other objects that settings have been loaded
   }

#region Menu UI interactions
   public void OnFullscreenToggleChanged() {
      Fullscreen = fullscreenToggle.isOn;
      ChangeWindowMode();
   }

   public void SFXVolumeChanged() {
      // A slider value of 75 becomes a volume of 0.75 and the label "75".
      SFXVolume = 0.01f * sfxVolumeSlider.value;
      sfxVolumeText.text = sfxVolumeSlider.value.ToString("F0");
   }

   public void OutlineSelectedTileChanged() {
      SelectedTileOutlineEnabled = outlineSelectedTileToggle.isOn;
   }

   public void OutlineRedValueChanged() {
      // The colour sliders give the 0 to 1 channel value directly, so 0.5 stays 0.5 and shows as
      // "0.50". The preview image takes the Vector4 through Unity's implicit conversion to Color.
      selectedTileOutlineColour.x = outlineRedValueSlider.value;
      outlineRedValueText.text = outlineRedValueSlider.value.ToString("F2");
      outlineExampleImage.color = selectedTileOutlineColour;
   }

   public void OutlineGreenValueChanged() {
      selectedTileOutlineColour.y = outlineGreenValueSlider.value;
      outlineGreenValueText.text = outlineGreenValueSlider.value.ToString("F2");
      outlineExampleImage.color = selectedTileOutlineColour;
   }

   public void OutlineBlueValueChanged() {
      selectedTileOutlineColour.z = outlineBlueValueSlider.value;
      outlineBlueValueText.text = outlineBlueValueSlider.value.ToString("F2");
      outlineExampleImage.color = selectedTileOutlineColour;
   }

   public void OnPlayerConfirmationToggleChanged() {
      ShowPlayerConfirmationPrompt = playerConfirmationPromptToggle.isOn;
   }
#endregion
   /// <summary>
   /// The callback runs after each later LoadGameSettings or SaveSettings call, including ones
   /// started from other menu instances.
   /// </summary>
   public void RegisterCallbackWithSettingsChangedEvent(UnityAction callback) {
      settingsSavedEvent.AddListener(callback);
   }

   protected override void Awake() {
      base.Awake();
      // Fills the controls from the static values after the base setup, so an opened menu shows
      // whatever was loaded or set last.
      UpdateSettingsUI();
   }

   protected override void Start() {
      base.Start();
   }

   /// <summary>
   /// Saves game settings to PlayerPrefs, and files a settingsSavedEvent event if any objects have requested to be informed.
   /// Reference repository: https://docs.unity3d.com/ScriptReference/PlayerPrefs.html
   /// </summary>
   private void SaveSettings() {
      // Booleans are stored as ints, 1 for true and 0 for false, because PlayerPrefs has no bool
      // type.
      PlayerPrefs.SetInt(fullscreenKey, Fullscreen ? 1 : 0);
      PlayerPrefs.SetFloat(sfxVolumeKey, SFXVolume);
      PlayerPrefs.SetInt(outlineSelectedTileKey, SelectedTileOutlineEnabled ? 1 : 0);
      PlayerPrefs.SetFloat(selectedTileOutlineRedValueKey, selectedTileOutlineColour.x);
      PlayerPrefs.SetFloat(selectedTileOutlineGreenValueKey, selectedTileOutlineColour.y);
      PlayerPrefs.SetFloat(selectedTileOutlineBlueValueKey, selectedTileOutlineColour.z);
      PlayerPrefs.SetInt(playerConfirmationPromptKey, ShowPlayerConfirmationPrompt ? 1 : 0);

      // Fires after every key is written, so listeners see the new static values.
      settingsSavedEvent?.Invoke();
   }

   /// <summary>
   /// Changes the window mode based on the current "Fullscreen" setting.
   /// </summary>
   private static void ChangeWindowMode() {
      // True selects exclusive fullscreen and false selects a normal window.
      if(Fullscreen) {
         Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen; //change window mode to fullscreen
      }
      else {
         Screen.fullScreenMode = FullScreenMode.Windowed; //change window mode to windowed
      }
   }

   /// <summary>
   /// Update each of the UI elements to reflect the current game settings (read from PlayerPrefs)
   /// </summary>
   public void UpdateSettingsUI() {
      fullscreenToggle.isOn = Fullscreen;
      // The inverse of SFXVolumeChanged: 0.5 puts the slider at 50 and the label at "50".
      sfxVolumeSlider.value = 100 * SFXVolume;
      sfxVolumeText.text = (100 * SFXVolume).ToString("F0");
      outlineSelectedTileToggle.isOn = SelectedTileOutlineEnabled;
      outlineRedValueSlider.value = selectedTileOutlineColour.x;
      outlineRedValueText.text = selectedTileOutlineColour.x.ToString("F2");
      outlineGreenValueSlider.value = selectedTileOutlineColour.y;
      outlineGreenValueText.text = selectedTileOutlineColour.y.ToString("F2");
      outlineBlueValueSlider.value = selectedTileOutlineColour.z;
      outlineBlueValueText.text = selectedTileOutlineColour.z.ToString("F2");
      // Keeps the preview image the same colour as the restored slider values.
      outlineExampleImage.color = selectedTileOutlineColour;
      playerConfirmationPromptToggle.isOn = ShowPlayerConfirmationPrompt;
   }
}
