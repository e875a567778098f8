using Unity.Netcode;

using UnityEngine;
using UnityEngine.SceneManagement;



/// <summary>
/// A derived class from the Menu class that handles the functionality of play menus used in Waste of Space, like the match settings menu.
/// </summary>
public class PlayMenu : Menu
{
    private MatchmakingSystem matchmakingSystem = null;
    private GameLobby gameLobby = null;

    [SerializeField, Tooltip("The game-object that contains all of the options for customizing the game settings.")] private GameObject gameSettingsMenu = null;
    [SerializeField, Tooltip("The game-object that's a parent to the play local match and cancel local match buttons.")] private GameObject playAndCancelButtons = null;

    [SerializeField, Tooltip("The image that displays a lock icon across the game settings.")] private GameObject gameSettingsLockedImage = null;
    [SerializeField, Tooltip("The image that displays a lock icon across the mutator settings.")] private GameObject mutatorSettingsLockedImage = null;
    [SerializeField, Tooltip("The text element that lets a player know they can't change the game settings while readied up.")] private GameObject settingsLockedText = null;


    /// <summary>
    /// Stops any coroutines that are still running on this menu when it's destroyed.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();

        StopAllCoroutines();
    } // OnDestroy()

    /// <summary>
    /// Closes the play menu, as well the match settings menu.
    /// </summary>
    public override void Close()
    {
        base.Close();

        // Hides the match settings and the play and cancel buttons whenever the play menu closes.
        ToggleLocalMatchSettings(false);
    } // Close()

    /// <summary>
    /// This function toggles the local match settings that can be toggled on the menu or its submenu.
    /// </summary>
    /// <param name="enabled"> Whether or not the match settings menu should be active or not. </param>
    public void ToggleLocalMatchSettings(bool enabled)
    {
        if (enabled)
        {
            // Closes the online submenu before showing the local settings, so the two are never
            // shown together.
            subMenu.Close();

            gameSettingsLockedImage.SetActive(false);
            mutatorSettingsLockedImage.SetActive(false);
            settingsLockedText.SetActive(false);
        }

        
        MatchSettings.ToggleMenu(enabled);

        playAndCancelButtons.SetActive(enabled);
    } // ToggleLocalMatchSettings()

    /// <summary>
    /// This function instructs the game manager to start a local match when its invoked.
    /// </summary>
    public void OnPlayLocal()
    {
        // If the game manager doesn't exist, we return in playing a match
        if (!matchmakingSystem)
        {
            return;
        }

        matchmakingSystem.PlayLocalMatch();
    } // OnPlayLocal()

    /// <summary>
    /// This function opens the online match menu in Waste of Space and closes the match settings menu.
    /// </summary>
    public async void OnPlayOnline()
    {
        // To avoid a nasty bug, we need to early return if the online match selection menu is already open.
        if (subMenu.gameObject.activeSelf) return;

        // Without a matchmaking system there is no online play to open.
        if (!matchmakingSystem) return;

        // Authentication is awaited before the submenu opens. On failure, the local settings stay
        // as they are.
        bool authenticationSucceeded = await matchmakingSystem.Authenticate();

        if (!authenticationSucceeded)
        {
            return;
        }

        ToggleLocalMatchSettings(false);

        subMenu.Open();
    } // OnPlayOnline()

    /// <summary>
    /// Any extra scene-dependent awake processes.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // Prefers the singleton and falls back to a scene search. It can still be null, which is
        // why OnPlayLocal checks for it.
        matchmakingSystem = MatchmakingSystem.Singleton ?? FindAnyObjectByType<MatchmakingSystem>();

        gameLobby = GameLobby.Singleton ?? FindAnyObjectByType<GameLobby>();
    } // Awake()

    /// <summary>
    /// Any extra scene-dependent start processes.
    /// </summary>
    protected override void Start()
    {
        base.Start();
    } // Start()
} // PlayMenu
