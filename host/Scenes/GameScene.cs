// Scene 2, "Kinectris": the gameplay scene. The grid's tiles, the players, the scoring, the mutators with their
// power-up counters, the side panel, the game-over menu, the pause menu and the selection wheel, built as the
// scripts look them up. Tiles are laid out in world units (one per cell); the camera maps them to the screen.
using System;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the whole gameplay scene in one pass. Each Set call names a field of the script it is
/// called on and returns that script, so the calls chain.
/// </summary>
public static class GameScene
{
    /// <summary>Enough tiles for the largest grid: 20 columns of 10 rows.</summary>
    public const int TileCount = 200;
    /// <summary>
    /// The column count of the tile layout; with TileCount it gives 200 / 20 = 10 rows, so tile i
    /// sits in row i / 20 and column i % 20, e.g. tile 47 in row 2, column 7.
    /// </summary>
    public const int Columns = 20;

    /// <summary>
    /// Runs when "Kinectris" is loaded, as registered in Program.StartGame. The order matters:
    /// objects handed to later Set calls, closures and local functions (the panel, gameOver, the
    /// prefabs, the tiles) are built before their use, and the Game Manager comes last because it
    /// takes references to most of what is built above it.
    /// </summary>
    public static void Build()
    {
        // A set seed makes each match repeatable, whatever the menus drew before it.
        Program.Seed();
        // The tile loop below adds one handler pair per tile, keyed by the tile's GameObject;
        // clearing first drops the pairs of tiles from an earlier load of this scene, so only the
        // current tiles remain.
        Commands.PointerHandlers.Clear();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // An orthographic size of 6 is half the view height, so the camera sees 12 world units
        // from top to bottom, more than the 10 rows of one-unit tiles.
        camera.orthographicSize = 6f;
        // At z = -10 the camera sits in front of the tiles and counters, which stay at z = 0.
        camera.transform.position = new Vector3(0, 0, -10);

        // The third argument of Ui.Node is the tag the scripts look the object up by, here
        // "Canvas".
        var canvas = Ui.Node<Canvas>("Canvas", null, "Canvas");
        // These let the buttons on this canvas receive pointer events.
        canvas.gameObject.AddComponent<EventSystem>();
        canvas.gameObject.AddComponent<GraphicRaycaster>();
        var gameplayCanvas = Ui.Node<Canvas>("Gameplay Canvas", null, "Gameplay Canvas");
        GameObject counterParent = Ui.Node("Counter Parent", null, "Counter Parent");
        // The same confirm prompt the main menu scene builds, placed on this canvas.
        SharedMenus.ConfirmPrompt(canvas.transform);

        var outline = new GameObject("Selected Tile Outline") { tag = "SelectedTileOutline" };
        // It starts 100 units out on each axis, far from the grid, so the outline shows on no tile
        // until one is selected.
        outline.transform.position = Vector3.one * 100f;
        outline.AddComponent<SelectedTileOutline>().Set("selectedTileOutlineRenderer", outline.AddComponent<SpriteRenderer>());

        var cursorIcon = Ui.Image("Cursor Helper Icon", canvas.transform, "Cursor Helper Icon");
        // The cursor script gets the default cursor texture and this icon; each player carries its
        // own cursor texture, set in MakePlayer.
        cursorIcon.gameObject.AddComponent<CursorScript>().Set("defaultCursor", Ui.Texture("Default Cursor")).Set("cursorHelperIcon", cursorIcon);

        new GameObject("Timeline") { tag = "Timeline" }.AddComponent<Timeline>();

        // The side panel: turn, score to win, maximum turns, tile coordinates, the hovered counter's properties,
        // the players' scores and streaks, the mutators and the restart, main menu and quit buttons.
        GameObject panel = Ui.Node("Side Panel", canvas.transform, "Side Panel");
        panel.AddComponent<Animator>();
        var panelButtons = panel.AddComponent<SidePanelMenuButtons>();
        // The turn number and the tile coordinates are found by tag, while the score to win and
        // maximum turns texts are handed to GameManager at the end.
        Ui.Text("Current Turn Number", panel.transform, "1", "Current Turn Number");
        var scoreToWin = Ui.Text("Score To Win", panel.transform, "Score to win: ");
        var maximumTurns = Ui.Text("Maximum Turns", panel.transform, "Maximum turns: ");
        Ui.Text("Tile Coordinates", panel.transform, "", "Tile Coordinates");
        // Each counter property line starts hidden; a tile's pointer handlers show and hide them
        // through ShowCounterProperties as the pointer enters and leaves.
        TextMeshProUGUI Property(string label) { var t = Ui.Text("Counter " + label, panel.transform, label); t.gameObject.SetActive(false); return t; }
        TextMeshProUGUI counterName = Property("Name"), counterType = Property("Type"), counterWeight = Property("Weight"),
            counterOwner = Property("Owner"), counterTether = Property("Tethered");
        // Kept in a variable because GameManager receives this button's GameObject as
        // sidePanelRestartButton.
        Button restart = Ui.Button("Restart", panel.transform, panelButtons.OnResetGame);
        Ui.Button("Main Menu", panel.transform, panelButtons.OnLoadMainMenu);
        Ui.Button("Quit", panel.transform, panelButtons.OnQuitGame);

        // Counters and effects (prefabs, kept out of the scene).
        GameObject pointsVFX = EngineLoop.BuildPrefab(() => Effect("Points Effect", true));
        GameObject blockedVFX = EngineLoop.BuildPrefab(() => Effect("Blocked Line Effect", true));
        // Built before the counter prefabs, since each of them takes the squash effect.
        GameObject squashVFX = EngineLoop.BuildPrefab(() => Effect("Squash Effect", false));
        GameObject mimic = EngineLoop.BuildPrefab(() => { var m = new GameObject("Counter Mimic"); m.AddComponent<SpriteRenderer>(); return m; });
        // The two player counters differ only in name, tag, sprite and owner; the owner "Cross
        // Player" or "Circle Player" equals the tag MakePlayer gives the matching player object.
        GameObject crossCounter = EngineLoop.BuildPrefab(() => CounterPrefab<Counter>("Cross", "Cross", Counter.CounterTypes.Player, "Cross Player", 1f, GravityMutator.GravityStrengths.Weak, squashVFX));
        GameObject circleCounter = EngineLoop.BuildPrefab(() => CounterPrefab<Counter>("Circle", "Circle", Counter.CounterTypes.Player, "Circle Player", 1f, GravityMutator.GravityStrengths.Weak, squashVFX));
        // The obstacle weighs half a player counter (0.5 against 1) and is the only counter with
        // strong gravity; the three power-ups weigh 0.1.
        GameObject block = EngineLoop.BuildPrefab(() => CounterPrefab<Counter>("Floating Block", "Floating Block", Counter.CounterTypes.Obstacle, "", 0.5f, GravityMutator.GravityStrengths.Strong, squashVFX));
        GameObject bomb = EngineLoop.BuildPrefab(() => CounterPrefab<Counter>("Bomb", "Bomb", Counter.CounterTypes.PowerUp, "", 0.1f, GravityMutator.GravityStrengths.Weak, squashVFX));
        // The tag "BridgeGap" has no space, unlike the name; it is the counterTag the Bridge Gap
        // mutator gets below, just as "Floating Block", "Bomb" and "Fling" match their mutators.
        GameObject bridge = EngineLoop.BuildPrefab(() => CounterPrefab<Counter>("Bridge Gap", "BridgeGap", Counter.CounterTypes.PowerUp, "", 0.1f, GravityMutator.GravityStrengths.Weak, squashVFX));
        // Fling is the one counter built with FlingCounter instead of the base Counter.
        GameObject fling = EngineLoop.BuildPrefab(() => CounterPrefab<FlingCounter>("Fling", "Fling", Counter.CounterTypes.PowerUp, "", 0.1f, GravityMutator.GravityStrengths.Weak, squashVFX));

        // The game-over menu: its panel is on screen while the animator's "Visible" is true, and off screen from the
        // start, once the scene's scripts have found its statistics.
        GameObject gameOverRoot = Ui.Node("Game Over Menu", canvas.transform);
        var gameOverAnimator = gameOverRoot.AddComponent<Animator>();
        var gameOver = gameOverRoot.AddComponent<GameOverMenu>();
        GameObject gameOverPanel = Ui.Node("Game Over Panel", gameOverRoot.transform);
        // The panel follows the animator's "Visible" bool directly: shown on true, hidden on
        // false.
        gameOverAnimator.BoolChanged += (name, value) => { if (name == "Visible") gameOverPanel.SetActive(value); };
        // Declared as null first so the lambda assigned next can name itself and unsubscribe.
        UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> hide = null;
        // Runs once, on the next scene load: it removes itself before anything else, and the if
        // skips a panel that has already been destroyed, since a destroyed Unity object tests
        // false.
        hide = (scene, mode) => { UnityEngine.SceneManagement.SceneManager.sceneLoaded -= hide; if (gameOverPanel) gameOverPanel.SetActive(false); };
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += hide;
        GameObject statistics = Ui.Node("Statistics", gameOverPanel.transform);
        var statisticsMenu = statistics.AddComponent<StatisticsMenu>();
        statisticsMenu.Set("parentMenu", gameOver);
        var outcome = Ui.Text("Outcome", statistics.transform);
        var foreground = Ui.Image("Outcome Background", statistics.transform);
        // The first two rows hold one value for the match; each of the other eight holds one value
        // per player, so the list carries 2 + 8 × 2 = 18 texts tagged "Statistic Value".
        string[] rows = { "Turn", "Match Time", "Score", "Longest Line", "Most Points In A Turn", "Highest Score Streak", "Highest Block Streak", "Power-Ups Used", "Time Playing", "Average Time Per Turn" };
        GameObject list = Ui.Node("Statistics List", statistics.transform);
        for (int i = 0; i < rows.Length; i++)
        {
            GameObject row = Ui.Node(rows[i], list.transform, "Statistic");
            if (i < 2) Ui.Text(rows[i] + " Value", row.transform, "", "Statistic Value");
            else { Ui.Text(rows[i] + " Cross", row.transform, "", "Statistic Value"); Ui.Text(rows[i] + " Circle", row.transform, "", "Statistic Value"); }
        }
        // Ends the match; its label goes to GameOverMenu as closeButtonText.
        Button close = Ui.Button("Close Results", statistics.transform, gameOver.EndMatch);
        // The toggle's image is handed to GameOverMenu together with both arrow sprites.
        var arrow = Ui.Button("Toggle Results", gameOverRoot.transform, gameOver.ToggleVisibility);
        gameOver.Set("subMenu", statisticsMenu).Set("statisticsList", list).Set("outcomeText", outcome).Set("foreground", foreground)
            .Set("closeButton", close).Set("closeButtonText", Ui.Text("Close Results Label", close.transform))
            .Set("visibilityButtonImage", arrow.GetComponent<Image>()).Set("arrowUp", Ui.Sprite("Arrow Up")).Set("arrowDown", Ui.Sprite("Arrow Down"));

        // The players.
        Player MakePlayer(string name, int index, GameObject counter, Color colour)
        {
            // Tagged "Cross Player" or "Circle Player"; like the counters, the player carries a
            // NetworkObject.
            var go = new GameObject(name + " Player") { tag = name + " Player" };
            go.AddComponent<AudioSource>();
            go.AddComponent<NetworkObject>();
            // The score text is tagged "Cross Score" or "Circle Score" and starts at "0"; only the
            // streak texts are passed to the player itself.
            Ui.Text(name + " Score", panel.transform, "0", name + " Score");
            return go.AddComponent<Player>().Set("playerName", name).Set("index", index).Set("counter", counter).Set("sprite", Ui.Sprite(name))
                .Set("cursorTexture", Ui.Texture(name + " Cursor")).Set("counterColour", colour)
                .Set("scoreStreakText", Ui.Text(name + " Score Streak", panel.transform, "Score Streak: +0"))
                .Set("blockStreakText", Ui.Text(name + " Block Streak", panel.transform, "Block Streak: +0"))
                .Set("scoringLineCreated", Ui.Clip("Scoring Line")).Set("scoringLineBlocked", Ui.Clip("Blocked Line")).Set("gameOverMenu", gameOver);
        }
        // Index 0 is Cross and 1 is Circle, the same order as the lobby's selectable player icons.
        MakePlayer("Cross", 0, crossCounter, new Color(0.9f, 0.2f, 0.2f));
        MakePlayer("Circle", 1, circleCounter, new Color(0.2f, 0.4f, 0.9f));

        // The mutators, each with its toggle button, slider and power-up icons, and the manager that finds them.
        new GameObject("Mutator Manager") { tag = "Mutator Manager" }.AddComponent<MutatorManager>();
        GameObject mutators = Ui.Node("Mutators", panel.transform);
        T MakeMutator<T>(string name, string tag, Mutator.MutatorTypes type, string counterTag) where T : Mutator
        {
            // Each mutator's node carries its own tag, e.g. "GravityMutator", under the shared
            // Mutators node in the side panel.
            GameObject go = Ui.Node(name, mutators.transform, tag);
            go.AddComponent<AudioSource>();
            var mutator = go.AddComponent<T>();
            // The toggle calls the mutator's OnToggleActiveState, so the mutator is added before
            // its button is made.
            Button toggle = Ui.Button(name + " Toggle", go.transform, mutator.OnToggleActiveState);
            mutator.Set("mutatorName", name).Set("mutatorType", type).Set("counterTag", counterTag).Set("toggleMutatorButton", toggle)
                .Set("icon", Ui.Sprite(name + " Icon")).Set("tileSprite", Ui.Sprite("Tile")).Set("tickSprite", Ui.Sprite("Tick"));
            return mutator;
        }
        // The slider's new value is dropped: the callback takes no argument, so each setter
        // (SetSpawnPercentage, SetGravityStrength) is called bare on every change. The setting
        // node also holds a value text.
        Slider MutatorSlider(Mutator mutator, string name, float min, float max, float value, UnityEngine.Events.UnityAction onChanged)
        {
            GameObject setting = Ui.Node(name + " Setting", mutator.transform);
            Ui.Text(name + " Value", setting.transform);
            return Ui.Slider(name, setting.transform, min, max, value, _ => onChanged());
        }
        // A player's power-up icon: shown while its mutator is on, black until the power-up is collected.
        Image Icon(string name, Transform parent) { Image icon = Ui.Image(name, parent, "Power-Up Icon", false); icon.color = Color.black; return icon; }
        // Each power-up mutator gets its own on-use effect prefab named after it, one icon per
        // player (Cross, then Circle), a use sound and an integer spawn chance.
        void PowerUp(PowerUpMutator mutator, PowerUpMutator.PowerUpTypes type, GameObject prefab, int chance)
        {
            GameObject effect = EngineLoop.BuildPrefab(() => Effect(mutator.name + " Effect", false));
            mutator.Set("powerUpType", type).Set("spawnChance", chance).Set("powerUpPrefab", prefab)
                .Set("crossPowerUpIcon", Icon("Cross " + mutator.name + " Icon", mutator.transform))
                .Set("circlePowerUpIcon", Icon("Circle " + mutator.name + " Icon", mutator.transform))
                .Set("onUseParticleEffect", effect).Set("onUseSound", Ui.Clip(mutator.name + " Sound"));
        }
        // Floating Blocks gets no PowerUp call: it takes the block prefab and a percentage slider
        // from 0 to 40 starting at 10, the same range and start as its slider in the main menu's
        // match settings.
        var floating = MakeMutator<FloatingBlocksMutator>("Floating Blocks", "FloatingBlocksMutator", Mutator.MutatorTypes.FloatingBlocks, "Floating Block");
        floating.Set("floatingBlockPrefab", block).Set("spawnPercentageSlider", MutatorSlider(floating, "Floating Blocks Percentage", 0, 40, 10, floating.SetSpawnPercentage));
        var bridgeGap = MakeMutator<BridgeGapMutator>("Bridge Gap", "BridgeGapMutator", Mutator.MutatorTypes.BridgeGap, "BridgeGap");
        // Bridge Gap starts with a spawn chance of 5, and its slider runs from 0 to 100 starting
        // at 5, as in the main menu.
        PowerUp(bridgeGap, PowerUpMutator.PowerUpTypes.BridgeGapMutator, bridge, 5);
        bridgeGap.Set("spawnPercentageSlider", MutatorSlider(bridgeGap, "Bridge Gap Spawn Chance", 0, 100, 5, bridgeGap.SetSpawnPercentage));
        var bombMutator = MakeMutator<BombMutator>("Bomb", "BombMutator", Mutator.MutatorTypes.Bomb, "Bomb");
        // Bomb and Fling both spawn with a chance of 8 and have no slider.
        PowerUp(bombMutator, PowerUpMutator.PowerUpTypes.BombMutator, bomb, 8);
        // Gravity has an empty counter tag, since it spawns no counter; its slider runs from 0 to
        // 1 and starts at 0, the two positions the main menu labels "Weak" and "Strong".
        var gravity = MakeMutator<GravityMutator>("Gravity", "GravityMutator", Mutator.MutatorTypes.Gravity, "");
        gravity.Set("gravityStrengthSlider", MutatorSlider(gravity, "Gravity Strength", 0, 1, 0, gravity.SetGravityStrength));
        var flingMutator = MakeMutator<FlingMutator>("Fling", "FlingMutator", Mutator.MutatorTypes.Fling, "Fling");
        PowerUp(flingMutator, PowerUpMutator.PowerUpTypes.FlingMutator, fling, 8);

        // The selection wheel, opened at the pointer while the right mouse button is held.
        var wheel = Ui.Node<SelectionWheel>("Selection Wheel", canvas.transform);
        wheel.Set("backImage", Ui.Image("Selection Wheel Back", wheel.transform));
        (string name, string tag, Vector3 offset)[] options =
            { ("Bridge Gap", "Bridge Gap Selection Wheel Icon", new Vector3(0, 80)), ("Bomb", "Bomb Selection Wheel Icon", new Vector3(-80, -50)), ("Fling", "Fling Selection Wheel Icon", new Vector3(80, -50)) };
        for (int i = 0; i < options.Length; i++)
        {
            // Built with no click handler; the option script gets the button itself and its index,
            // 0, 1 or 2 in the order listed.
            Button optionButton = Ui.Button(options[i].name + " Option", wheel.transform, null, options[i].tag);
            optionButton.transform.localPosition = options[i].offset;
            optionButton.gameObject.AddComponent<SelectionWheelOption>().Set("optionName", options[i].name).Set("optionIndex", i)
                .Set("icon", optionButton.GetComponent<Image>()).Set("button", optionButton);
        }

        // The grid: tiles in rows of Columns, index 0 top left, inside four walls.
        GameObject grid = Ui.Node("Tile Grid", gameplayCanvas.transform, "Tile Grid");
        var layout = grid.AddComponent<GridLayoutGroup>();
        // Each cell is one world unit square, matching the camera's world-unit scale.
        layout.cellSize = Vector2.one;
        layout.constraintCount = Columns;
        var gridAnimator = grid.AddComponent<Animator>();
        var tileGrid = grid.AddComponent<TileGrid>();
        // Only the "Open" bool turning true reports the grid's animation as finished; turning it
        // false does nothing here.
        gridAnimator.BoolChanged += (name, value) => { if (name == "Open" && value) tileGrid.AnimationFinished(); };
        var walls = new GameObject[4];
        string[] wallNames = { "Top Wall", "Left Wall", "Bottom Wall", "Right Wall" };
        for (int i = 0; i < 4; i++)
        {
            walls[i] = new GameObject(wallNames[i]);
            walls[i].transform.SetParent(gameplayCanvas.transform, false);
            // Even indices (top, bottom) get a 40 by 1 box and odd ones (left, right) a 1 by 40
            // box, each placed half a unit from the canvas origin in its own direction.
            walls[i].AddComponent<BoxCollider2D>().size = i % 2 == 0 ? new Vector2(40, 1) : new Vector2(1, 40);
            walls[i].transform.localPosition = i switch { 0 => Vector3.up * 0.5f, 1 => Vector3.left * 0.5f, 2 => Vector3.down * 0.5f, _ => Vector3.right * 0.5f };
        }
        tileGrid.Set("tileWalls", walls);
        var tiles = new GameObject[TileCount];
        // All 200 tiles are built whatever grid size the match uses.
        for (int i = 0; i < TileCount; i++)
        {
            GameObject tileObject = Ui.Node("Tile " + i, grid.transform, "Cell");
            var tile = tileObject.AddComponent<Tile>();
            tileObject.AddComponent<Image>().sprite = Ui.Sprite("Tile");
            // Clicking a tile's button calls that tile's Place.
            tileObject.AddComponent<Button>().onClick.AddListener(tile.Place);
            var trigger = tileObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(0.1f, 0.1f); // with the 0.9 counter box, a counter is in one tile at a time
            // The first action of the pair shows the hovered tile's counter properties and
            // highlight, the second hides both again.
            Commands.PointerHandlers[tileObject] = (() => { tile.ShowCounterProperties(true); tile.Highlight(true); },
                                                    () => { tile.ShowCounterProperties(false); tile.Highlight(false); });
            tiles[i] = tileObject;
        }

        // The pause menu (Escape) with its options submenu.
        var pause = Ui.Node<PauseMenu>("Pause Menu", canvas.transform);
        // The pause menu's submenu is the shared options menu, with the pause menu as its parent.
        pause.Set("subMenu", SharedMenus.Options(pause.transform, pause));

        // Built last, once every object it is handed exists; Program.StartGame gives GameManager
        // execution order -100.
        var gameManager = new GameObject("Game Manager") { tag = "Game Manager" };
        // Solutions shares the Game Manager object and gets the highlighted player sprites and the
        // two scoring line effects.
        gameManager.AddComponent<Solutions>().Set("circleHighlighted", Ui.Sprite("Circle Highlighted")).Set("crossHighlighted", Ui.Sprite("Cross Highlighted"))
            .Set("pointsVFX", pointsVFX).Set("blockedScoringLineVFX", blockedVFX);
        gameManager.AddComponent<GameManager>().Set("gameOverMenu", gameOver).Set("tileObjects", tiles).Set("scoreToWinText", scoreToWin)
            .Set("maximumTurnsText", maximumTurns).Set("sidePanelRestartButton", restart.gameObject)
            .Set("counterNameText", counterName).Set("counterTypeText", counterType).Set("counterWeightText", counterWeight)
            .Set("counterOwnerText", counterOwner).Set("counterTetherStateText", counterTether)
            .Set("counterMimic", mimic).Set("powerUpWheel", wheel);
    }

    /// <summary>A short-lived effect: a floating graphic for points, else a plain timed effect.</summary>
    private static GameObject Effect(string name, bool floating)
    {
        GameObject effect = Ui.Node(name);
        // Both kinds last 0.5 seconds; the floating kind also gets an Image for the graphic it
        // shows.
        if (floating) { effect.AddComponent<Image>(); effect.AddComponent<FloatingGraphic>().Set("maximumLifetime", 0.5f); }
        else effect.AddComponent<DestroyAfterSetTime>().Set("lifetime", 0.5f).Set("maximumLifetime", 0.5f);
        return effect;
    }

    /// <summary>A counter: sprite, kinematic body, solid box, sounds, network components and its trail.</summary>
    private static GameObject CounterPrefab<T>(string name, string tag, Counter.CounterTypes type, string owner, float mass,
        GravityMutator.GravityStrengths strength, GameObject squashVFX) where T : Counter
    {
        var go = new GameObject(name) { tag = tag };
        go.AddComponent<SpriteRenderer>().sprite = Ui.Sprite(name);
        var body = go.AddComponent<Rigidbody2D>();
        // A kinematic body is not moved by physics forces; its mass is still set and repeated to
        // the counter as kinematicMass.
        body.bodyType = RigidbodyType2D.Kinematic;
        body.mass = mass;
        // A 0.9 by 0.9 box in a one-unit cell leaves 0.05 clear on each side, so the boxes of
        // counters in neighbouring cells don't overlap.
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.9f, 0.9f);
        go.AddComponent<AudioSource>();
        go.AddComponent<NetworkObject>();
        go.AddComponent<NetworkTransform>();
        var trail = new GameObject("Trail");
        trail.transform.SetParent(go.transform, false);
        // The trail child starts with emitting switched off.
        trail.AddComponent<TrailRenderer>().emitting = false;
        go.AddComponent<T>().Set("counterName", name).Set("unhighlightedCounter", Ui.Sprite(name)).Set("highlightedCounter", Ui.Sprite(name + " Highlighted"))
            .Set("counterType", type).Set("kinematicMass", mass).Set("ownerName", owner).Set("spawnSound", Ui.Clip("Spawn"))
            .Set("squashSound", Ui.Clip("Squash")).Set("squashVFX", squashVFX).Set("gravityStrength", strength)
            .Set("tetherLineMaterial", new Material { name = "Tether" });
        return go;
    }
}
