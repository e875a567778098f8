using UnityEngine;
using Unity.Netcode;

/// <summary>
/// A class that stores all of the settings of the individual mutator settings slots in the mutator settings menu.
/// </summary>
public class MutatorSettings : MonoBehaviour
{
    #region Nested Types

    /// <summary>
    /// A custom group structure for QOL.
    /// </summary>
    [System.Serializable]
    public struct SettingsData : INetworkSerializable
    {
        /// <summary>
        /// The mutator's unqiue name.
        /// </summary>
        [Tooltip("The mutator's unqiue name.")]
        public Mutator.MutatorTypes mutatorType;

        /// <summary>
        /// The values of this mutator's individual settings.
        /// </summary>
        [HideInInspector]
        public Setting.SettingData[] mutatorSettings;
        #region Network methods
        public void NetworkSerialize<T>(BufferSerializer<T> bufferSerializer) where T : IReaderWriter
        {
            bufferSerializer.SerializeValue(ref mutatorType);
            // The settings array must be non-null when sent, so SaveMutatorSettings must have run
            // at least once.
            bufferSerializer.SerializeValue(ref mutatorSettings);
        }
        #endregion
    }

    #endregion

    #region Accessors

    /// <summary>
    /// The getter returns a copy of the struct, although the array inside it is still shared.
    /// </summary>
    public SettingsData Settings { get { return settings; } private set { } }

    #endregion

    /// <summary>
    /// The mutator's serializable settings.
    /// </summary>
    [SerializeField]
    private SettingsData settings = new();

    private Setting[] settingScripts = null;

    /// <summary>
    /// Call to toggle the interactability of the mutator settings.
    /// </summary>
    /// <param name="interactable">A boolean indicating whether or not the settings should be interactible.</param>
    public void ToggleInteractability(bool interactable)
    {
        foreach (var settingScript in settingScripts)
        {
            settingScript.ToggleInteractability(interactable);
        }
    }
    
    /// <summary>
    /// Call to load the default settings.
    /// </summary>
    public void PresetChanged()
    {
        foreach (var settingScript in settingScripts)
        {
            settingScript.PresetChanged();
        }
    }

    /// <summary>
    /// Find all of the setting scripts for this mutator and subscribe to their setting changed events.
    /// </summary>
    private void Awake()
    {
        settingScripts = GetComponentsInChildren<Setting>();
        foreach (var settingScript in settingScripts)
        {
            // Every change to a setting rebuilds the whole array, so settings stays in step with
            // the UI.
            settingScript.SubscribeToSettingChangedEvent(SaveMutatorSettings);
        }
    }

    /// <summary>
    /// Save all the setting scripts into the `settings` data struct.
    /// </summary>
    private void SaveMutatorSettings()
    {
        // A new array is made each time rather than filling the old one, so values handed out
        // earlier are not changed.
        settings.mutatorSettings = new Setting.SettingData[settingScripts.Length];

        for (int i = 0; i < settingScripts.Length; i++)
        {
            settings.mutatorSettings[i] = settingScripts[i].Data;
        }
    }
}
