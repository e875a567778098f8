using Unity.Netcode;

using UnityEngine;


/// <summary>
/// A derived class from the Menu class that toggles the in-game pause menu, which opens and closes its options submenu.
/// </summary>
public class PauseMenu : Menu
{
    private bool isPaused = false; // Whether the player has toggled the pause menu on or not

    private GameSettingsMenu optionsMenu = null;

    /// <summary>
    /// Opens the submenu attached to this pause menu, which is the options menu.
    /// </summary>
    public override void Open()
    {
        // Opens only the options submenu. Its parentMenu link opens the pause menu itself, through
        // ToggleState.
        subMenu.Open();
    } // Open()

    /// <summary>
    /// Closes the options menu if if it's open. Note that once the options menu is closed, the
    /// pause menu is automatically closed. The pause menu should never close before the options menu.
    /// </summary>
    public override void Close()
    {
        // Does not close itself. Closing the submenu is expected to close the pause menu as well.
        if (subMenu && subMenu.gameObject.activeInHierarchy)
        {
            subMenu.Close();
        }
    } // Close()

    /// <summary>
    /// This function toggles the in-game pause menu on and off. The pause menu is opened if it
    /// was toggled on and closed if it was toggled off.
    /// </summary>
    public void TogglePause()
    {
        // Follows what is on screen, so closing the options another way keeps the next toggle in step.
        isPaused = !(subMenu && subMenu.gameObject.activeInHierarchy);

        if (isPaused == true)
        {
            Open();
        }

        else if (isPaused == false)
        {
            Close();
        }
    } // TogglePause()

    /// <summary>
    /// Any extra Awake() processes.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
    } // Awake()

    /// <summary>
    /// Any extra Start() processes.
    /// </summary>
    protected override void Start()
    {
        base.Start();
    } // Start()

    /// <summary>
    /// Any extra Update() processes.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        HandleInput();
    } // Update()

    /// <summary>
    /// This function handles the input from the player. Pressing the escape key toggles the pause menu.
    /// </summary>
    private void HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            TogglePause();

            return;
        }
    } // HandleInput()
} // PauseMenu
