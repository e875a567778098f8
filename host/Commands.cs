// The player's typed commands, each carried out as the player's action on the engine stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns each typed line into a player action. Each helper returns null on success or a message
/// that Execute prints.
/// </summary>
public static class Commands
{
    /// <summary>Pointer enter and exit wiring of the scenes' objects, as the engine's event triggers hold it.</summary>
    public static readonly Dictionary<GameObject, (Action enter, Action exit)> PointerHandlers = new Dictionary<GameObject, (Action, Action)>();

    /// <summary>What the pointer is on since the last hover.</summary>
    private static GameObject pointedAt;

    /// <summary>Carries out one command line; false when the player quits.</summary>
    public static bool Execute(string line)
    {
        // Splitting with RemoveEmptyEntries collapses repeated spaces, and rest rejoins the
        // remaining words with single spaces, so "click  Play   Button" looks for "Play Button".
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank line runs no frames and keeps the command loop going.
        if (words.Length == 0) return true;
        string rest = string.Join(' ', words.Skip(1));
        string error = null;
        switch (words[0].ToLowerInvariant())
        {
            case "quit": return false;
            // Returns before the quarter-second run at the end, so the game does not advance.
            case "show": return true;
            case "wait":
                // On success it runs the given time instead of the usual 0.25 s and returns at
                // once, so "wait 2" advances exactly 2 seconds.
                if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) error = "wait takes a number of seconds";
                else { EngineLoop.RunFor(seconds); return true; }
                break;
            case "click": error = Click(rest); break;
            case "set":
                // The last word is the value and the words between are the name: "set Music Volume
                // 0.5" sets "Music Volume" to 0.5.
                if (words.Length < 3) error = "set takes a name and a value";
                else error = Set(string.Join(' ', words.Skip(1).Take(words.Length - 2)), words[^1]);
                break;
            case "hover": error = Pointer(rest, true); break;
            case "unhover": error = Pointer(rest, false); break;
            case "key":
                // The match ignores case, so "key space" finds KeyCode.Space.
                if (!Enum.TryParse(rest, true, out KeyCode key)) error = "Unknown key: " + rest;
                else Input.PressKey(key);
                break;
            case "mouse":
                // Needs exactly two numbers after the word, parsed with the invariant culture, so
                // the decimal mark is always '.'.
                if (words.Length != 3 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                    || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) error = "mouse takes X and Y";
                else Input.mousePosition = new Vector3(x, y, 0f);
                break;
            // Button index 1 is the right mouse button.
            case "rightdown": Input.SetMouseButton(1, true); break;
            case "rightup": Input.SetMouseButton(1, false); break;
            default: error = "Unknown command: " + words[0] + " (commands: click, set, hover, unhover, key, mouse, rightdown, rightup, wait, show, quit)"; break;
        }
        // A failed command runs no frames. A successful one runs 0.25 s, so its effects show
        // before the screen is printed.
        if (error != null) Console.WriteLine(error);
        else EngineLoop.RunFor(0.25f);
        // Every command except quit returns true, failed ones included.
        return true;
    }

    /// <summary>The active objects of that name on screen, in the order of the scenes.</summary>
    public static IEnumerable<GameObject> Named(string name) =>
        UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID).Select(t => t.gameObject).Where(g => g.name == name);

    private static string Click(string name)
    {
        // Takes the first same-named object, in instance-id order, whose Button component is
        // enabled.
        Button button = Named(name).Select(g => g.GetComponent<Button>()).FirstOrDefault(b => b && b.enabled);
        if (!button) return "No button on screen named: " + name;
        if (!button.interactable) return name + " can't be pressed now.";
        // As the engine's event system does in Update: after the frame's physics, so what the click destroys is gone at
        // the end of that frame, before the next physics step.
        System.Threading.SynchronizationContext.Current.Post(_ => button.onClick.Invoke(), null);
        // The click is only queued here. It fires during the frames that Execute runs afterwards.
        return null;
    }

    private static string Set(string name, string value)
    {
        // Any Selectable qualifies here, but only the four kinds below can be set.
        GameObject target = Named(name).FirstOrDefault(g => g.GetComponent<Selectable>());
        if (!target) return "No control on screen named: " + name;
        if (!target.GetComponent<Selectable>().interactable) return name + " can't be changed now.";
        // The kinds are tried in this order, so an object with several of them is treated as the
        // first one found.
        if (target.TryGetComponent(out Toggle toggle))
        {
            // Accepts on, true or 1 and off, false or 0, in any case.
            bool? on = value.ToLowerInvariant() switch { "on" or "true" or "1" => true, "off" or "false" or "0" => false, _ => null };
            if (on == null) return "A toggle takes on or off";
            toggle.isOn = on.Value;
        }
        else if (target.TryGetComponent(out Slider slider))
        {
            if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return "A slider takes a number";
            slider.value = f;
        }
        else if (target.TryGetComponent(out TMP_Dropdown dropdown))
        {
            // Option text is matched first, ignoring case. Failing that, the value is read as an
            // index, so "2" picks index 2 unless an option is named "2".
            int index = dropdown.options.FindIndex(o => string.Equals(o.text, value, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && !int.TryParse(value, out index)) return "No option " + value + " in " + name;
            // Catches numeric indexes that are negative or past the last option.
            if (index < 0 || index >= dropdown.options.Count) return "No option " + value + " in " + name;
            dropdown.value = index;
        }
        else if (target.TryGetComponent(out TMP_InputField field))
        {
            // The split drops empty words, so typing "" (two quote marks) is the way to clear the
            // field.
            field.text = value == "\"\"" ? "" : value;
        }
        else return name + " can't be set";
        return null;
    }

    private static string Pointer(string name, bool enter)
    {
        // Only objects wired into PointerHandlers can be pointed at.
        GameObject target = Named(name).FirstOrDefault(g => PointerHandlers.ContainsKey(g));
        if (!target) return "Nothing to point at named: " + name;
        // Hovering also moves the mouse to the target's screen point when a main camera exists.
        if (enter && Camera.main) Input.mousePosition = Camera.main.WorldToScreenPoint(target.transform.position);
        // The pointer leaves what it was on before it enters the next thing.
        if (enter && pointedAt && pointedAt != target && PointerHandlers.TryGetValue(pointedAt, out var left)) left.exit?.Invoke();
        // Unhover clears the remembered object even when the target is a different object.
        pointedAt = enter ? target : null;
        (Action onEnter, Action onExit) = PointerHandlers[target];
        (enter ? onEnter : onExit)?.Invoke();
        return null;
    }
}
