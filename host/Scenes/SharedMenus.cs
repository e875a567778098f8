// Menus that both the "Main Menu" and the "Kinectris" scenes hold: the options menu (GameSettingsMenu) and the
// confirm prompt (ConfirmChoiceMenu).
using UnityEngine;
using UnityEngine.UI;

public static class SharedMenus
{
    /// <summary>The options menu, hidden until opened; its controls are wired to GameSettingsMenu.</summary>
    public static GameSettingsMenu Options(Transform parent, Menu parentMenu)
    {
        // The root is created inactive, so the menu stays hidden until it is activated, and the
        // GameSettingsMenu added next does not run Awake until then, by which point every Set call
        // below has already filled its fields.
        GameObject root = Ui.Node("Options Menu", parent, active: false);
        var menu = root.AddComponent<GameSettingsMenu>();
        // Set writes by field name and throws MissingFieldException when neither GameSettingsMenu
        // nor a base class has that field, so each string here must match a field name exactly.
        menu.Set("parentMenu", parentMenu);
        // Each lambda drops the value the control passes and calls a handler with no argument; Ui
        // sets the starting value before adding the listener, so building the control does not
        // call the handler.
        menu.Set("fullscreenToggle", Ui.Toggle("Fullscreen", root.transform, true, _ => menu.OnFullscreenToggleChanged()));
        // Whole-number slider from 0 to 100, starting at 50.
        menu.Set("sfxVolumeSlider", Ui.Slider("SFX Volume", root.transform, 0, 100, 50, _ => menu.SFXVolumeChanged()));
        menu.Set("sfxVolumeText", Ui.Text("SFX Volume Value", root.transform));
        menu.Set("outlineSelectedTileToggle", Ui.Toggle("Outline Selected Tile", root.transform, true, _ => menu.OutlineSelectedTileChanged()));
        menu.Set("outlineExampleImage", Ui.Image("Outline Example", root.transform));
        // These three sliders pass wholeNumbers false, so they move continuously between 0 and 1;
        // they start at red 1, green 1, blue 0.
        menu.Set("outlineRedValueSlider", Ui.Slider("Outline Red", root.transform, 0, 1, 1, _ => menu.OutlineRedValueChanged(), false));
        menu.Set("outlineRedValueText", Ui.Text("Outline Red Value", root.transform));
        menu.Set("outlineGreenValueSlider", Ui.Slider("Outline Green", root.transform, 0, 1, 1, _ => menu.OutlineGreenValueChanged(), false));
        menu.Set("outlineGreenValueText", Ui.Text("Outline Green Value", root.transform));
        menu.Set("outlineBlueValueSlider", Ui.Slider("Outline Blue", root.transform, 0, 1, 0, _ => menu.OutlineBlueValueChanged(), false));
        menu.Set("outlineBlueValueText", Ui.Text("Outline Blue Value", root.transform));
        menu.Set("playerConfirmationPromptToggle", Ui.Toggle("Confirmation Prompt", root.transform, true, _ => menu.OnPlayerConfirmationToggleChanged()));
        Ui.Button("Close Options", root.transform, menu.Close);
        return menu;
    }

    /// <summary>The yes/no prompt that ConfirmChoiceMenu shows before a player's action goes through.</summary>
    public static ConfirmChoiceMenu ConfirmPrompt(Transform parent)
    {
        GameObject root = Ui.Node("Confirm Prompt", parent);
        // Unlike Options, the component is added while the root is still active, so its Awake runs
        // at once, before the text and buttons exist; the root is hidden only at the end.
        var prompt = root.AddComponent<ConfirmChoiceMenu>();
        Ui.Text("Confirm Question", root.transform, "Are you sure?");
        Ui.Button("Confirm", root.transform, prompt.Confirm);
        Ui.Button("Cancel", root.transform, prompt.Cancel);
        root.SetActive(false);
        return prompt;
    }
}
