/*
 * Makes the selected-tile outline pulse by sweeping its sprite's alpha between 0 and 1 every
 * frame. Whether it shows and its base colour come from the game settings menu, once in Awake and
 * again each time that menu calls back after a settings change.
 */
using UnityEngine;

public class SelectedTileOutline : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer selectedTileOutlineRenderer = null;

    private Vector4 outlineColour = Vector4.one;
    /// <summary>
    /// Alpha source: Lerp clamps it to 0–1, so each fade takes about one second of frame time and
    /// any alpha from the settings colour is overwritten.
    /// </summary>
    private float outlineTransparencyTimer = 1.0f;
    private bool fadeIn = false;
    private GameSettingsMenu settingsMenu = null;

    private void Awake()
    {
        settingsMenu = FindFirstObjectByType<GameSettingsMenu>(FindObjectsInactive.Include);
        settingsMenu.RegisterCallbackWithSettingsChangedEvent(UpdateSetting);
        UpdateSetting();
    }

    private void Update()
    {
        Flash();
    }

    private void UpdateSetting()
    {
        selectedTileOutlineRenderer.enabled = GameSettingsMenu.SelectedTileOutlineEnabled;
        outlineColour = GameSettingsMenu.SelectedTileOutlineColour;
    }

    private void Flash()
    {
        // The direction flips on the alpha written last frame, so each end is held one extra
        // frame. For example, timer 0.2 and deltaTime 0.5 give alpha 0 this frame, and the switch
        // to fading in happens next frame.
        if (fadeIn)
        {
            outlineTransparencyTimer += Time.deltaTime;
            if (outlineColour.w >= 1.0f)
            {
                fadeIn = false;
                outlineTransparencyTimer = 1.0f;
            }
        }
        else
        {
            outlineTransparencyTimer -= Time.deltaTime;
            if (outlineColour.w <= 0.0f)
            {
                fadeIn = true;
                outlineTransparencyTimer = 0.0f;
            }
        }

        outlineColour.w = Mathf.Lerp(0.0f, 1.0f, outlineTransparencyTimer);
        selectedTileOutlineRenderer.color = outlineColour;
    }
}
