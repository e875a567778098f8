using UnityEngine;
using UnityEngine.SceneManagement;


/// <summary>
/// Main menu class. Controls the functionality behind buttons and how to quit the game.
/// </summary>
public class MainMenu : Menu
{
    /// <summary>
    /// DELEGATE Method invoked when the play button is pressed. Opens up the matchmaking menu.
    /// </summary>
    public void OnPlay()
    {
        subMenu.Open();
    }

    /// <summary>
    /// DELEGATE Method invoked when the quit/exit button is pressed. Closes the game completely, shutting it off.
    /// </summary>
    public async void OnQuit()
    {
        // Quits only after the player confirms; a cancel leaves the game running.
        if (!await ConfirmChoiceMenu.WaitForPlayerConfirmation()) return;

        // Application.Quit has no effect in the editor; it only closes a built player.
        Application.Quit();
    }

    /// <summary>
    /// Method invoked once when the object initializes. Looks up the Kinectris game scene.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // The returned Scene is discarded, so this call has no effect on what loads.
        SceneManager.GetSceneByName("Kinectris");
    }

    [SerializeField]
    private Texture2D defaultCursor = null;
}
