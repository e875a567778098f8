using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;


/// <summary>
/// A class that contains all of the functions needed to do things like go to main menu, restart a match, or end gameplay.
/// </summary>
public class SidePanelMenuButtons : NetworkBehaviour
{
    // An event invoked when the player leaves a match, so that other scripts can register callbacks to run when that happens.
    private UnityEvent LeaveMatchEvent = new UnityEvent();

    private GameManager gameManager = null;
    private MatchmakingSystem matchmakingSystem = null;

    private void Awake()
    {
        // Leaving is routed through the event so that callbacks registered by other scripts run
        // when the player leaves.
        LeaveMatchEvent.AddListener(LeaveMatch);
    }

    /// <summary>
    /// Upon starting, this script gets the GameManager and the matchmaking system.
    /// </summary>
    void Start()
    {
        // Throws if there is no object tagged "Game Manager" in the scene.
        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();

        matchmakingSystem = MatchmakingSystem.Singleton ?? FindAnyObjectByType<MatchmakingSystem>();
    }

    /// <summary>
    /// The function called when pressing the "Yes" option for resetting the game check.
    /// </summary>
    public async void OnResetGame()
    {
        // Waits for the yes or no dialog. Anything other than a confirmation cancels the action.
        if (await ConfirmChoiceMenu.WaitForPlayerConfirmation() == false) return;
        

        // Call the switch to reset the scene
        gameManager.ResetGame();
    } // OnResetGame()

    /// <summary>
    /// The function called when pressing the "Yes" option for the Menu check.
    /// </summary>
    public async void OnLoadMainMenu()
    {
        if (await ConfirmChoiceMenu.WaitForPlayerConfirmation() == false) return;

        LeaveMatchEvent?.Invoke();
    } // OnLoadMainMenu()

    /// <summary>
    /// The function called when pressing the "Yes" option for the Quit check.
    /// </summary>
    public async void OnQuitGame()
    {
        if (await ConfirmChoiceMenu.WaitForPlayerConfirmation() == false) return;

        Application.Quit();
    } // OnQuitGame()

    /// <summary>
    /// A function to register a callback to the LeaveMatchEvent.
    /// </summary>
    /// <param name="callback"> A reference to a callback function invoked when leaving a match. </param>
    public void RegisterCallbackWithLeaveEvent(UnityAction callback)
    {
        LeaveMatchEvent.AddListener(callback);
    }

    private void LeaveMatch()
    {
        // Without a matchmaking system, this falls back to a plain scene load by name.
        if (!matchmakingSystem)
        {
            SceneManager.LoadScene("Main Menu");

            return;
        }

        matchmakingSystem.LoadMainMenu(true, LoadSceneMode.Single, false);
    }

} // SidePanelMenuButtons
