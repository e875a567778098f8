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
    public static string Print()
    {
        var screen = new StringBuilder();
        screen.AppendLine("== " + SceneManager.GetActiveScene().name + " ==");
        foreach (TMP_Text text in Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.InstanceID))
            if (text.enabled && !string.IsNullOrEmpty(text.text))
                screen.AppendLine($"  {text.name}: {text.text.Replace("\n", " / ")}{(text.color == Color.yellow ? " *" : "")}");
        var controls = Object.FindObjectsByType<Selectable>(FindObjectsSortMode.InstanceID).Where(s => s.enabled && !s.GetComponent<Tile>()).ToList();
        string buttons = string.Join(", ", controls.OfType<Button>().Where(b => b.interactable).Select(b => b.name));
        if (buttons != "") screen.AppendLine("  [buttons] " + buttons);
        foreach (Selectable control in controls)
        {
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
        GameManager gameManager = Object.FindFirstObjectByType<GameManager>();
        if (gameManager && gameManager.Tiles != null) screen.Append(Board(gameManager));
        return screen.ToString().TrimEnd();
    }

    private static string Board(GameManager gameManager)
    {
        int columns = GameObject.FindGameObjectWithTag("Tile Grid").GetComponent<GridLayoutGroup>().constraintCount;
        var board = new StringBuilder("  [board] " + (gameManager.GameOver ? "match over" : gameManager.WhoseTurnIsIt.Name + " to play") + "\n");
        for (int i = 0; i < gameManager.Tiles.Length; i++)
        {
            if (i % columns == 0) board.Append("  ");
            board.Append(Cell(gameManager.Tiles[i]));
            if (i % columns == columns - 1 || i == gameManager.Tiles.Length - 1) board.Append('\n');
        }
        return board.ToString();
    }

    private static char Cell(Tile tile)
    {
        if (!tile) return ' ';
        Counter counter = tile.AssignedCounter;
        if (counter)
            return counter.tag switch
            {
                "Cross" => 'X', "Circle" => 'O', "Bomb" => 'B', "BridgeGap" => 'G', "Fling" => 'F', _ => '#'
            };
        return tile.GetComponent<Image>().color == Color.white ? '.' : '-';
    }
}
