/*
 * Two xUnit facts drive the game through Play.Run and check its printed text. The first runs the
 * game twice on one prefs file, so the second run can check that options set in the first were
 * kept and then used in a match. The second uses a fresh temporary file, so no saved options can
 * affect it.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Options and local match settings, through the start program.</summary>
public class SettingsTests
{
    [Fact]
    public void OptionsAreSavedOnCloseLoadedAtTheNextStartAndFollowedInTheGame()
    {
        string prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");
        // Only this run's effect on the prefs file matters; its printed output is ignored.
        Play.Run(prefs, "click Options", "set SFX Volume 30", "set Outline Red 0.25", "set Confirmation Prompt off", "click Close Options");

        string output = Play.Run(prefs, "click Options", "show", "click Close Options", "click Play", "click Local Match",
            "set Match Preset Short", "click Play Local", "wait 2.5", "click Tile 112", "hover Tile 112", "click Restart", "wait 0.3");
        // Cutting at the first "> show" limits the option checks to text printed after that
        // command.
        string options = output.Substring(output.IndexOf("> show", StringComparison.Ordinal));
        Assert.Contains("SFX Volume Value: 30", options);
        Assert.Contains("[Outline Red] 0.25", options);
        Assert.Contains("[Confirmation Prompt] off", options);
        // The first of the three colour numbers is the Red value 0.25 set in the first run.
        Assert.Contains("[outline] on Tile 112, colour 0.25 1.00 0.00", output);
        string screen = Play.LastScreen(output);
        // After Restart, no question and turn 1 again show that the saved "off" prompt setting was
        // used.
        Assert.DoesNotContain("Confirm Question", screen);
        Assert.Contains("Current Turn Number: 1", screen);
        Assert.Contains("  ................", screen);
    }

    [Fact]
    public void PresetsMoveTheControlsAndTheGameAppliesTheSettings()
    {
        string output = Play.Run(null, "click Play", "click Local Match", "set Match Preset Long", "set Mutator Preset All",
            "set Score To Win 0", "set Gravity Strength 1", "show", "click Play Local", "wait 2.5");
        string menu = output.Substring(output.IndexOf("> show", StringComparison.Ordinal));
        // Score To Win is typed as 0 but shown as 4 points, and Gravity Strength 1 as Strong, so
        // the menu shows mapped values rather than the typed numbers.
        foreach (string shown in new[] { "Grid Size Value: 20 x 10 (200)", "Score To Win Value: 4 points", "Maximum Turns Value: 120 turns",
            "[Floating Blocks] on", "[Floating Blocks Percentage] 5", "[Bridge Gap] on", "[Bridge Gap Spawn Chance] 8", "[Bomb] on",
            "[Gravity] on", "Gravity Strength Value: Strong", "[Fling] on" })
            Assert.Contains(shown, menu);

        string game = Play.LastScreen(output);
        Assert.Contains("Score To Win: Score to win: 4", game);
        Assert.Contains("Maximum Turns: Maximum turns: 120", game);
        foreach (string mutator in new[] { "Floating Blocks", "Bridge Gap", "Bomb", "Gravity", "Fling" })
            Assert.Contains(mutator + " Toggle [on]", game);
        Assert.Contains("[Floating Blocks Percentage] 5", game);
        Assert.Contains("[Bridge Gap Spawn Chance] 8", game);
        Assert.Contains("[Gravity Strength] 1", game);
        string[] rows = Play.Rows(game);
        // Ten rows of 20 cells each match the "20 x 10" grid size shown in the menu.
        Assert.Equal(10, rows.Length);
        Assert.All(rows, row => Assert.Equal(20, row.Length));
    }
}
