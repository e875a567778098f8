// Prints what the screen shows: the active scene, the texts by object name, the controls and, in the gameplay
// scene, the board (X Cross, O Circle, # obstacle, B/G/F power-ups, . a lit empty tile, - a greyed one).
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class ScreenPrinter
{
    /// <summary>
    /// Each call queries the loaded objects again and has one side effect: it empties every
    /// AudioSource's played list, so a sound is reported only by the first Print after it starts.
    /// </summary>
    public static string Print()
    {
        var screen = new StringBuilder();
        screen.AppendLine("== " + SceneManager.GetActiveScene().name + " ==");
        // GameObject.Find returns only active objects, so the marker shows only while the loading
        // screen object is active.
        if (GameObject.Find("Loading Screen")) screen.AppendLine("  [loading screen]");
        BackgroundCounter[] falling = Object.FindObjectsByType<BackgroundCounter>(FindObjectsSortMode.None);
        // This line appears whenever any BackgroundCounter exists, but it counts only those with
        // IsOnScreen true, so it can read "0 counters falling".
        if (falling.Length > 0) screen.AppendLine($"  [background] {falling.Count(c => c.IsOnScreen)} counters falling");
        // Sorting by instance ID keeps the order the same from call to call; newlines become " / "
        // so each text stays on one line, and a trailing * marks text coloured exactly yellow.
        foreach (TMP_Text text in Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.InstanceID))
            if (text.enabled && !string.IsNullOrEmpty(text.text))
                screen.AppendLine($"  {text.name}: {text.text.Replace("\n", " / ")}{(text.color == Color.yellow ? " *" : "")}");
        // Tiles are Selectables too; they are left out here because the board section prints them.
        var controls = Object.FindObjectsByType<Selectable>(FindObjectsSortMode.InstanceID).Where(s => s.enabled && !s.GetComponent<Tile>()).ToList();
        // A button showing the tick art (a switched-on mutator) is listed, marked [on], even when it can't be pressed.
        static bool Ticked(Button b) => b.image?.sprite?.name == "Tick";
        // A button is listed if it can be pressed or shows the Tick sprite, so a non-interactable
        // ticked button named M still prints as "M [on]".
        string buttons = string.Join(", ", controls.OfType<Button>().Where(b => b.interactable || Ticked(b)).Select(b => b.name + (Ticked(b) ? " [on]" : "")));
        if (buttons != "") screen.AppendLine("  [buttons] " + buttons);
        foreach (Selectable control in controls)
        {
            // Controls without a case here, such as plain buttons, map to null and are skipped. A
            // slider formats with at most two decimals: 50 gives "50", 0.333 gives "0.33". A
            // dropdown whose value lies outside its option list prints the raw index.
            string value = control switch
            {
                Toggle t => t.isOn ? "on" : "off",
                Slider s => s.value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture),
                TMP_Dropdown d => d.options.Count > d.value ? d.options[d.value].text : d.value.ToString(),
                TMP_InputField f => "\"" + f.text + "\"",
                _ => null
            };
            if (value != null) screen.AppendLine($"  [{control.name}] {value}");
        }
        // Lit power-up icons (collected) and the pointer's helper icon; the open selection wheel's options and where they are.
        string icons = string.Join(", ", Object.FindObjectsByType<Image>(FindObjectsSortMode.InstanceID)
            .Where(i => i.enabled && i.color == Color.white && (i.CompareTag("Power-Up Icon") || i.CompareTag("Cursor Helper Icon")))
            .Select(i => i.CompareTag("Power-Up Icon") ? i.name : "pointer shows " + i.sprite?.name));
        if (icons != "") screen.AppendLine("  [icons] " + icons);
        string wheel = string.Join(", ", Object.FindObjectsByType<SelectionWheelOption>(FindObjectsSortMode.InstanceID)
            .Select(o => $"{o.name} at {o.transform.position.x:0} {o.transform.position.y:0}"));
        if (wheel != "") screen.AppendLine("  [wheel] " + wheel);
        // The sounds started since the last screen, and the short-lived effects on screen.
        AudioSource[] sources = Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.InstanceID);
        // The clips are gathered from every source before any list is cleared.
        string heard = string.Join(", ", sources.SelectMany(s => s.played).Select(c => c.name));
        foreach (AudioSource source in sources) source.played.Clear();
        if (heard != "") screen.AppendLine("  [sounds] " + heard);
        // Removes the "(Clone)" suffix Unity gives instantiated copies, so an effect prints under
        // its prefab's name.
        string effects = string.Join(", ", Object.FindObjectsByType<DestroyAfterSetTime>(FindObjectsSortMode.InstanceID).Select(e => e.name.Replace("(Clone)", "")));
        if (effects != "") screen.AppendLine("  [effects] " + effects);
        GameManager gameManager = Object.FindFirstObjectByType<GameManager>();
        SpriteRenderer outline = GameObject.FindGameObjectWithTag("SelectedTileOutline")?.GetComponent<SpriteRenderer>();
        // The outlined tile is the first one whose x and y exactly equal the outline's; z is
        // dropped by the Vector2 cast. With no GameManager, no tiles or no outline, the result is
        // null.
        Tile outlined = gameManager?.Tiles?.FirstOrDefault(t => t && outline && (Vector2)t.transform.position == (Vector2)outline.transform.position);
        if (outlined && outline.enabled) screen.AppendLine($"  [outline] on {outlined.name}, colour {outline.color.r:0.00} {outline.color.g:0.00} {outline.color.b:0.00}");
        // A GameManager with tiles exists only in the gameplay scene, so other scenes print no
        // board.
        if (gameManager && gameManager.Tiles != null) screen.Append(Board(gameManager));
        return screen.ToString().TrimEnd();
    }

    private static string Board(GameManager gameManager)
    {
        GameObject grid = GameObject.FindGameObjectWithTag("Tile Grid");
        // The grid's Animator bool "Open" decides whether the cells are printed at all.
        if (!grid.GetComponent<Animator>().GetBool("Open")) return "  [board] closed\n";
        int columns = grid.GetComponent<GridLayoutGroup>().constraintCount;
        var board = new StringBuilder("  [board] " + (gameManager.GameOver ? "match over" : gameManager.WhoseTurnIsIt.Name + " to play") + "\n");
        for (int i = 0; i < gameManager.Tiles.Length; i++)
        {
            // Worked case: with 7 tiles and 3 columns, indexes 0, 3 and 6 start rows with an
            // indent, and indexes 2 and 5 end them.
            if (i % columns == 0) board.Append("  ");
            board.Append(Cell(gameManager.Tiles[i]));
            // The second test ends a last partial row: in the 7-tile case, index 6 gets its
            // newline here.
            if (i % columns == columns - 1 || i == gameManager.Tiles.Length - 1) board.Append('\n');
        }
        return board.ToString();
    }

    private static char Cell(Tile tile)
    {
        // A missing or destroyed tile prints as a space, so the columns stay aligned.
        if (!tile) return ' ';
        Counter counter = tile.AssignedCounter;
        // Any counter tag not named below prints as '#'.
        if (counter)
            return counter.tag switch
            {
                "Cross" => 'X', "Circle" => 'O', "Bomb" => 'B', "BridgeGap" => 'G', "Fling" => 'F', _ => '#'
            };
        // An empty tile prints '.' when its Image is exactly white and '-' for any other colour.
        return tile.GetComponent<Image>().color == Color.white ? '.' : '-';
    }
}
