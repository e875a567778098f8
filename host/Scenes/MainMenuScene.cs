// Scene 1, "Main Menu": the falling background counters, the main menu (play, options, quit), the confirm prompt,
// the play menu with the local match settings (Setting and MutatorSettings controls, tagged as MatchSettings looks
// them up) and the lobby menu for online play. The match settings start active so that MatchmakingSystem finds them
// by tag when the scene has loaded (its sceneLoaded handler hides them) and the Settings wake with the scene.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Names = Setting.SettingNames;
using Types = Setting.SettingTypes;
using Formats = Setting.SettingFormats;

/// <summary>
/// Builds the main menu scene; as in GameScene, each Set names a field of its script and returns
/// the script, so the calls chain.
/// </summary>
public static class MainMenuScene
{
    public static void Build()
    {
        Transform canvas = Ui.Node<Canvas>("Main Menu Canvas").transform;

        // The background: counters that fall across the screen, spawned from the prefab and recycled.
        GameObject counter = EngineLoop.BuildPrefab(() => Ui.Image("Background Counter", null).gameObject.AddComponent<BackgroundCounter>().gameObject);
        // Two player sprites and three power-up sprites, the same counters the gameplay scene
        // uses.
        Ui.Node<MainMenuBackground>("Background", canvas).Set("backgroundCounter", counter)
            .Set("playerCounterSprites", new[] { Ui.Sprite("Cross"), Ui.Sprite("Circle") })
            .Set("powerUpCounterSprites", new[] { Ui.Sprite("Bomb"), Ui.Sprite("Bridge Gap"), Ui.Sprite("Fling") });

        // Built before the play menu, so "Cancel" names the prompt's button while the prompt is up.
        SharedMenus.ConfirmPrompt(canvas);

        var mainMenu = Ui.Node<MainMenu>("Main Menu", canvas);
        Ui.Text("Title", mainMenu.transform, "Kinectris");
        Ui.Button("Play", mainMenu.transform, mainMenu.OnPlay);
        Ui.Button("Quit", mainMenu.transform, mainMenu.OnQuit);
        // The options menu is built before its button, whose click needs the menu's Open; the main
        // menu is its parent.
        GameSettingsMenu options = SharedMenus.Options(canvas, mainMenu);
        Ui.Button("Options", mainMenu.transform, options.Open);

        var playMenu = Ui.Node<PlayMenu>("Play Menu", canvas, active: false);
        mainMenu.Set("subMenu", playMenu).Set("defaultCursor", Ui.Texture("Default Cursor"));
        // Local Match and Cancel both go through ToggleLocalMatchSettings, with true to show the
        // local settings and false to hide them.
        Ui.Button("Local Match", playMenu.transform, () => playMenu.ToggleLocalMatchSettings(true));
        Ui.Button("Play Online", playMenu.transform, playMenu.OnPlayOnline);
        // The Play Local and Cancel row starts hidden.
        GameObject playAndCancel = Ui.Node("Play And Cancel Buttons", playMenu.transform, active: false);
        Ui.Button("Play Local", playAndCancel.transform, playMenu.OnPlayLocal);
        Ui.Button("Cancel", playAndCancel.transform, () => playMenu.ToggleLocalMatchSettings(false));
        Ui.Button("Back", playMenu.transform, playMenu.Close);

        // The match settings. A Setting sits on a row holding its control (and a slider's value text); the control's
        // change saves the setting, and a preset dropdown also moves the other controls to the preset.
        GameObject matchSettings = Ui.Node("Match Settings", canvas, "Match Settings Menu Parent");
        // Builds one setting row, the control first and then the Setting. The save callback
        // captures the local setting, still null while the control is built and assigned on
        // return, so a later change runs SaveSettingValue on the finished Setting. Slider rows get
        // a value text made here, which replaces any text passed in; missing numbers or strings
        // become empty arrays.
        Setting Row(string name, Transform parent, Names id, Types type, Func<Action, Selectable> control, TextMeshProUGUI text = null,
            Formats format = Formats.Number, string affix = "", int[] numbers = null, string[] strings = null, string tag = null)
        {
            GameObject row = Ui.Node(name + " Setting", parent, tag);
            Setting setting = null;
            // The control is made with no parent and moved into the row with worldPositionStays
            // false, so it keeps its local layout.
            control(() => setting.SaveSettingValue()).transform.SetParent(row.transform, false);
            if (type == Types.Slider) text = Ui.Text(name + " Value", row.transform);
            return setting = row.AddComponent<Setting>().Set("setting", new Setting.SettingData(id, type, 0, 0)).Set("displayFormat", format)
                .Set("sliderValueText", text).Set("textAffix", affix).Set("numberValues", numbers ?? new int[0]).Set("stringValues", strings ?? new string[0]);
        }
        // A slider row runs from 0 to max; each change calls save and drops the slider's value.
        Setting SliderRow(string name, Transform parent, Names id, int max, int value, Formats format, string affix, int[] numbers = null, string[] strings = null) =>
            Row(name, parent, id, Types.Slider, save => Ui.Slider(name, null, 0, max, value, _ => save()), null, format, affix, numbers, strings);
        // The dropdown's start value is set without notify, so building it neither saves nor fires
        // the preset callback; a user change saves first, then runs presetChanged.
        Setting DropdownRow(string name, Transform parent, Names id, string tag, string[] options, int value, Action presetChanged) =>
            Row(name, parent, id, Types.Dropdown, save =>
            {
                TMP_Dropdown dropdown = Ui.Dropdown(name, null, options, _ => { save(); presetChanged(); });
                dropdown.SetValueWithoutNotify(value);
                return dropdown;
            }, tag: tag);

        GameObject game = Ui.Node("Game Settings", matchSettings.transform, "Match Settings Menu");
        // Null until the array below is filled; the preset callback reads the variable only when
        // it runs, after Build has assigned it, and calls PresetChanged on each of the three game
        // setting rows.
        Setting[] gameSettings = null;
        // The presets are "Short", "Medium" and "Long", starting at index 1; each game slider also
        // starts at its middle position, 1.
        DropdownRow("Match Preset", game.transform, Names.MatchPreset, "Match Settings Preset Setting", new[] { "Short", "Medium", "Long" }, 1,
            () => { foreach (Setting s in gameSettings) s.PresetChanged(); });
        // Each slider has three positions, 0 to 2, for three values; the grid sizes are the tile
        // counts 16 × 8 = 128, 18 × 9 = 162 and 20 × 10 = 200, the largest equal to
        // GameScene.TileCount.
        gameSettings = new[]
        {
            SliderRow("Grid Size", game.transform, Names.GridSize, 2, 1, Formats.String, "", new[] { 128, 162, 200 }, new[] { "16 x 8", "18 x 9", "20 x 10" }),
            SliderRow("Score To Win", game.transform, Names.ScoreToWin, 2, 1, Formats.Number, " points", new[] { 4, 8, 12 }),
            SliderRow("Maximum Turns", game.transform, Names.MaximumTurns, 2, 1, Formats.Number, " turns", new[] { 40, 80, 120 }),
        };
        // The lock indicators start hidden; the play menu and the lobby menu both receive them.
        GameObject gameLocked = Ui.Image("Game Settings Locked", game.transform, active: false).gameObject;

        GameObject mutators = Ui.Node("Mutator Settings", matchSettings.transform);
        // Filled after its preset dropdown in the same way as gameSettings; the mutator preset has
        // four entries and starts at "None".
        MutatorSettings[] slots = null;
        DropdownRow("Mutator Preset", mutators.transform, Names.MutatorPreset, "Mutator Settings Preset Setting",
            new[] { "None", "Obstacles", "RockyStart", "All" }, 0, () => { foreach (MutatorSettings s in slots) s.PresetChanged(); });
        // A mutator slot: a MutatorSettings of the given type, an on/off toggle row, and an
        // optional slider row built by the callback with the same setting name as the toggle, e.g.
        // Names.FloatingBlocks for both.
        MutatorSettings Slot(string name, Mutator.MutatorTypes type, Names id, Action<Transform> slider = null)
        {
            GameObject go = Ui.Node(name + " Mutator", mutators.transform);
            var slot = go.AddComponent<MutatorSettings>().Set("settings", new MutatorSettings.SettingsData { mutatorType = type });
            Row(name, go.transform, id, Types.Toggle, save => Ui.Toggle(name, null, false, _ => save()));
            slider?.Invoke(go.transform);
            return slot;
        }
        // Bomb and Fling get only a toggle; Gravity's slider has two positions, shown as "Weak"
        // and "Strong".
        slots = new[]
        {
            Slot("Floating Blocks", Mutator.MutatorTypes.FloatingBlocks, Names.FloatingBlocks,
                t => SliderRow("Floating Blocks Percentage", t, Names.FloatingBlocks, 40, 10, Formats.Number, "%")),
            Slot("Bridge Gap", Mutator.MutatorTypes.BridgeGap, Names.BridgeGap,
                t => SliderRow("Bridge Gap Spawn Chance", t, Names.BridgeGap, 100, 5, Formats.Number, "%")),
            Slot("Bomb", Mutator.MutatorTypes.Bomb, Names.Bomb),
            Slot("Gravity", Mutator.MutatorTypes.Gravity, Names.Gravity,
                t => SliderRow("Gravity Strength", t, Names.Gravity, 1, 0, Formats.String, "", null, new[] { "Weak", "Strong" })),
            Slot("Fling", Mutator.MutatorTypes.Fling, Names.Fling),
        };
        GameObject mutatorsLocked = Ui.Image("Mutator Settings Locked", mutators.transform, active: false).gameObject;
        // This text is made through Ui.Text without an active flag, so it is hidden on the next
        // line.
        GameObject settingsLocked = Ui.Text("Settings Locked", matchSettings.transform, "The settings can't be changed while you're ready.").gameObject;
        settingsLocked.SetActive(false);

        // The lobby menu: search bar, hosting, search results and the connected lobby.
        var lobby = Ui.Node<LobbyMenu>("Lobby Menu", canvas, active: false);
        // The play menu sits between the main menu (its parent) and the lobby menu (its submenu).
        playMenu.Set("parentMenu", mainMenu).Set("subMenu", lobby).Set("gameSettingsMenu", matchSettings).Set("playAndCancelButtons", playAndCancel)
            .Set("gameSettingsLockedImage", gameLocked).Set("mutatorSettingsLockedImage", mutatorsLocked).Set("settingsLockedText", settingsLocked);
        TMP_InputField Field(string name, Transform parent) => Ui.Node<TMP_InputField>(name, parent);
        // A status text that starts hidden.
        GameObject Message(string name, Transform parent, string text) { var m = Ui.Text(name, parent, text).gameObject; m.SetActive(false); return m; }

        GameObject searchBar = Ui.Node("Search Bar", lobby.transform);
        TMP_InputField lobbyName = Field("Lobby Name", searchBar.transform);
        Ui.Button("Create Lobby", searchBar.transform, lobby.OnCreateLobby);
        Button search = Ui.Button("Search", searchBar.transform, lobby.OnSearch);

        GameObject hostArea = Ui.Node("Host Settings Area", lobby.transform, active: false);
        GameObject host = Ui.Node("Host Settings", hostArea.transform);
        TextMeshProUGUI hostedName = Ui.Text("Hosted Lobby Name", host.transform);
        TMP_InputField hostPassword = Field("Host Password", host.transform);
        Button confirmHost = Ui.Button("Host Lobby", host.transform, lobby.OnConfirmHostingLobby);
        Ui.Button("Cancel Hosting", host.transform, lobby.OnCancelHostingLobby);

        GameObject resultsArea = Ui.Node("Search Results", lobby.transform, active: false);
        TextMeshProUGUI resultsMessage = Ui.Text("Search Results Message", resultsArea.transform);
        // The results area holds five lobby slots, with their texts and lock icons in arrays
        // indexed like the slots.
        const int resultCount = 5;
        var results = new GameObject[resultCount];
        TextMeshProUGUI[] names = new TextMeshProUGUI[resultCount], counts = new TextMeshProUGUI[resultCount], ids = new TextMeshProUGUI[resultCount];
        var locks = new Image[resultCount];
        for (int i = 0; i < resultCount; i++)
        {
            // Each slot is a button made with no handler; the listener added below captures this
            // iteration's result, declared inside the loop, so each slot selects its own lobby.
            Button slot = Ui.Button("Lobby Result " + (i + 1), resultsArea.transform, null);
            names[i] = Ui.Text(slot.name + " Name", slot.transform);
            locks[i] = Ui.Image(slot.name + " Lock", slot.transform);
            counts[i] = Ui.Text(slot.name + " Players", slot.transform);
            ids[i] = Ui.Text(slot.name + " Id", slot.transform);
            var result = slot.gameObject.AddComponent<LobbySearchResult>().Set("lobbyID", ids[i]).Set("lobbyName", names[i]);
            slot.onClick.AddListener(() => lobby.OnSelectLobby(result));
            (results[i] = slot.gameObject).SetActive(false);
        }
        // The join password field and the Join button both start hidden.
        TMP_InputField joinPassword = Field("Join Password", resultsArea.transform);
        joinPassword.gameObject.SetActive(false);
        Button join = Ui.Button("Join", resultsArea.transform, lobby.OnJoin);
        join.gameObject.SetActive(false);

        GameObject details = Ui.Node("Lobby Details", lobby.transform, active: false);
        TextMeshProUGUI connectedName = Ui.Text("Connected Lobby Name", details.transform);
        TextMeshProUGUI connectedPassword = Ui.Text("Connected Lobby Password", details.transform);
        var players = new GameObject[2];
        var playerNames = new TextMeshProUGUI[2];
        var playerIcons = new Image[2];
        var ready = new Toggle[2];
        // Two player entries in the lobby details, each hidden at first.
        for (int i = 0; i < 2; i++)
        {
            players[i] = Ui.Node("Player " + (i + 1), details.transform, active: false);
            playerNames[i] = Ui.Text(players[i].name + " Name", players[i].transform, "Player");
            playerIcons[i] = Ui.Image(players[i].name + " Icon", players[i].transform);
            ready[i] = Ui.Toggle(players[i].name + " Ready", players[i].transform, false);
            // The ready toggles can't be clicked directly; the separate Ready button calls
            // OnReady.
            ready[i].interactable = false;
        }
        Ui.Button("Ready", details.transform, lobby.OnReady);
        Ui.Button("Leave", details.transform, () => lobby.OnLeave(true));

        // The lobby gets the same three lock indicators as the play menu; its password icons are
        // unlocked first and locked second, and its player icons Cross first and Circle second.
        lobby.Set("parentMenu", playMenu).Set("lobbyTextInputField", lobbyName)
            .Set("hostSettingsArea", hostArea).Set("hostSettings", host).Set("hostingLobbyMessage", Message("Hosting Message", hostArea.transform, "Creating the lobby..."))
            .Set("lobbyNameSetting", hostedName).Set("hostPasswordInputField", hostPassword).Set("confirmCreateLobbyButton", confirmHost)
            .Set("searchBarArea", searchBar).Set("lobbySearchResultsArea", resultsArea)
            .Set("searchingMessage", Message("Searching Message", lobby.transform, "Searching for lobbies...")).Set("lobbySearchResults", results)
            .Set("searchResultsMessage", resultsMessage).Set("lobbySearchResultName", names).Set("lobbySearchResultLockedIcon", locks)
            .Set("lobbySearchResultPlayerCount", counts).Set("lobbySearchResultId", ids).Set("searchButton", search)
            .Set("joinPasswordInputField", joinPassword).Set("joinButton", join).Set("joinButtonBackground", join.GetComponent<Image>())
            .Set("joiningLobbyMessage", Message("Joining Message", lobby.transform, "Joining the lobby..."))
            .Set("passwordProtectedIcons", new[] { Ui.Sprite("Unlocked"), Ui.Sprite("Locked") })
            .Set("lobbyDetails", details).Set("connectedLobbyName", connectedName).Set("connectedLobbyPassword", connectedPassword)
            .Set("playerDetails", players).Set("playerNames", playerNames).Set("readyStateToggleButtons", ready).Set("playerIcons", playerIcons)
            .Set("selectablePlayerIcons", new[] { Ui.Sprite("Cross"), Ui.Sprite("Circle") }).Set("matchSettingsMenu", matchSettings)
            .Set("settingsLockedText", settingsLocked).Set("matchSettingsLockedImage", gameLocked).Set("mutatorSettingsLockedImage", mutatorsLocked);
    }
}
