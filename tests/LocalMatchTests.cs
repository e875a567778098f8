/*
 * Plays local matches from the main menu by sending text commands to the start program through
 * Play.Run and reading back the screens it prints with Play.LastScreen and Play.After. Short,
 * Tiles and Screen build the command lists: menu steps up to an open grid, then tile clicks that
 * alternate between Cross and Circle, because a refused click does not pass the turn. Boards print
 * the top row first, one character per tile, so on the short grid tile n sits in row n / 16 and
 * column n % 16. A '.' marks a playable tile, a '-' a greyed one, and X and O are counters.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Local matches and the scoring rules, played through the start program.</summary>
public class LocalMatchTests
{
    /// <summary>A local match with the short preset: 16 columns, 8 rows (bottom row 112–127), 4 to win, 40 turns.</summary>
    private static string[] Short(params string[] then) =>
        new[] { "click Play", "click Local Match", "set Match Preset Short", "click Play Local", "wait 2.5" }.Concat(then).ToArray();

    private static string[] Tiles(params int[] tiles) => tiles.Select(t => "click Tile " + t).ToArray();

    /// <summary>
    /// Only the last printed screen is kept, so the assertions see the state after every command
    /// has run.
    /// </summary>
    private static string Screen(params string[] commands) => Play.LastScreen(Play.Run(null, commands));

    [Fact]
    public void StartLoadsTheMainMenuWithFallingCounters()
    {
        string output = Play.Run(null, "wait 1");
        Assert.StartsWith("== Main Menu ==", output);
        // The pattern [1-9]\d* rejects zero: at least one background counter must be falling after
        // a second.
        Assert.Matches(@"\[background\] [1-9]\d* counters falling", Play.LastScreen(output));
    }

    [Fact]
    public void QuitAsksFirstAndPlayOpensThePlayMenu()
    {
        // The first Quit is cancelled and the game goes on; the second is confirmed, so the game
        // closes and the trailing show command is never echoed.
        string output = Play.Run(null, "click Quit", "click Cancel", "wait 0.3", "click Play", "click Quit", "click Confirm", "wait 0.5", "show");
        Assert.Contains("Confirm Question: Are you sure?", Play.After(output, "click Quit"));
        Assert.Contains("Local Match", Play.After(output, "click Play"));
        Assert.Contains("Game closed.", output);
        Assert.DoesNotContain("> show", output);
    }

    [Fact]
    public void PlayLocalCoversTheScreenThenOpensTheGrid()
    {
        string output = Play.Run(null, "click Play", "click Local Match", "set Match Preset Short", "click Play Local", "wait 2.5");
        Assert.Contains("[loading screen]", Play.After(output, "click Play Local"));
        string screen = Play.LastScreen(output);
        Assert.Contains("== Kinectris ==", screen);
        Assert.DoesNotContain("[loading screen]", screen);
        // Seven rows of '-' sit over one row of '.', so at the start only the sixteen tiles of the
        // bottom row can take a counter.
        Assert.Contains("[board] Cross to play\n" + string.Concat(Enumerable.Repeat("  ----------------\n", 7)) + "  ................", screen);
    }

    [Fact]
    public void CountersGoOnTheBottomRowOrOnACounterAndTurnsAlternate()
    {
        // Cross plays 112. Tile 50 is neither on the bottom row nor on a counter, so it is refused
        // and the turn stays 2. Circle plays 96 on top of 112 and Cross plays 113, which leaves
        // turn 4 with Circle to play.
        string output = Play.Run(null, Short(Tiles(112, 50, 96, 113).Concat(new[] { "hover Tile 112", "hover Tile 96" }).ToArray()));
        Assert.Contains("Current Turn Number: 2", Play.After(output, "click Tile 50"));
        string pointed = Play.After(output, "hover Tile 112");
        Assert.Contains("Current Turn Number: 4", pointed);
        Assert.Contains("[board] Circle to play", pointed);
        Assert.Contains("  O.--------------\n  XX..............", pointed);
        // Coordinates are the column and then the row, counted from 1: tile 112 is column 0, row
        // 7, shown as 1, 8, and tile 96 gives 1, 7.
        Assert.Contains("Tile Coordinates: 1, 8", pointed);
        Assert.Contains("Counter Name: Name: Cross", pointed);
        Assert.Contains("Counter Owner: Owner: Cross", pointed);
        // Pointing at the next tile leaves the first: its counter's details give way.
        string screen = Play.LastScreen(output);
        Assert.Contains("Tile Coordinates: 1, 7", screen);
        Assert.Contains("Counter Owner: Owner: Circle", screen);
    }

    [Theory]
    [InlineData(new[] { 112, 96, 113, 97, 114, 98, 115 })]                        // along a row
    [InlineData(new[] { 112, 120, 96, 121, 80, 104, 64 })]                        // up a column
    [InlineData(new[] { 112, 113, 97, 114, 115, 98, 82, 99, 127, 83, 67 })]        // up and to the right
    [InlineData(new[] { 115, 114, 98, 113, 112, 97, 81, 96, 127, 80, 64 })]        // up and to the left
    public void FourInALineScoresItsLength(int[] moves)
    {
        // Cross makes the even-numbered moves. In the up-and-right case its tiles 112, 97, 82 and
        // 67 climb one row and one column at a time, held up by the counters stacked under them,
        // and the line scores its length, 4.
        string screen = Screen(Short(Tiles(moves)));
        Assert.Contains("Cross Score: 4", screen);
        Assert.Contains("Cross Score Streak: Score Streak: +1", screen);
        Assert.Contains("Circle Score: 0", screen);
    }

    [Fact]
    public void CuttingALineOfFourScoresABlockButClosingTheEndOfThreeDoesNot()
    {
        // Circle holds 113, 114, 116 and 117, with 115 empty between them; Cross's last move, 115,
        // cuts that line and scores one block point. In the second game Cross holds 112 to 114,
        // and Circle's 115 only closes the end of three, which earns nothing.
        string screen = Screen(Short(Tiles(127, 113, 126, 114, 120, 116, 111, 117, 115)));
        Assert.Contains("Cross Score: 1", screen);
        Assert.Contains("Cross Block Streak: Block Streak: +1", screen);
        Assert.Contains("Circle Score: 0", screen);
        screen = Screen(Short(Tiles(112, 96, 113, 97, 114, 115)));
        Assert.Contains("Circle Score: 0", screen);
        Assert.Contains("Circle Block Streak: Block Streak: +0", screen);
    }

    [Fact]
    public void AStreakAddsToTheNextLineAndALineIsPaidOnce()
    {
        // Medium preset: 18 columns, 9 rows (bottom row 144–161), 8 to win.
        string output = Play.Run(null, new[] { "click Play", "click Local Match", "click Play Local", "wait 2.5" }
            .Concat(Tiles(144, 161, 145, 160, 146, 159, 147, 126, 148, 127, 149, 128, 150, 143, 151, 142, 152)).Append("wait 1.5").ToArray());
        // Cross fills the bottom row rightwards from 144 while Circle plays away from it. The
        // score is 4 once 144 to 147 is complete and 9 at the end, so the next four-long stretch
        // paid 4 plus the +1 streak.
        Assert.Contains("Cross Score: 4", Play.After(output, "click Tile 148"));
        string screen = Play.LastScreen(output);
        Assert.Contains("Cross Score: 9", screen);
        Assert.Contains("Cross Score Streak: Score Streak: +2", screen);
        Assert.Contains("Outcome: Cross Wins!", screen);
        Assert.Contains("Most Points In A Turn Cross: 5 *", screen); // the streak bonus counts in the turn's points
    }

    [Fact]
    public void ReachingTheScoreEndsTheMatchWithResultsAndTheMenuRestartsIt()
    {
        // The results are opened during play, and Cross takes 8 seconds over the winning move.
        string output = Play.Run(null, Short(Tiles(112, 96, 113, 97, 114, 98).Concat(new[] { "click Toggle Results", "wait 8", "click Tile 115",
            "wait 1.5", "click Toggle Results", "click Toggle Results", "click Close Results" }).ToArray()));
        // The win came on the seventh move, 115, so Turn Value is 7. Cross's four turns include
        // the eight-second wait, so its time is at least 8 seconds and its average at least 8 / 4
        // = 2.
        string results = Play.After(output, "wait 1.5");
        Assert.Contains("Outcome: Cross Wins!", results);
        Assert.Contains("[board] match over", results);
        Assert.Contains("Turn Value: 7", results);
        Assert.Contains("Score Cross: 4 *", results);
        Assert.Contains("Score Circle: 0\n", results);
        Assert.Contains("Longest Line Cross: 4 *", results);
        Assert.True(int.Parse(Regex.Match(results, @"Time Playing Cross: (\d+) S").Groups[1].Value) >= 8);
        Assert.True(int.Parse(Regex.Match(results, @"Average Time Per Turn Cross: (\d+) S").Groups[1].Value) >= 2);
        Assert.DoesNotContain("Outcome:", Play.After(output, "click Toggle Results", 2));
        string restarted = Play.LastScreen(output);
        Assert.Contains("Current Turn Number: 1", restarted);
        Assert.Contains("Cross Score: 0", restarted);
        Assert.Contains("  ................", restarted);
        // The search starts at the board marker so the text before it does not count; the board
        // must hold no X counter.
        Assert.DoesNotContain("X", restarted.Substring(restarted.IndexOf("[board]", StringComparison.Ordinal)));
    }

    [Fact]
    public void TheLastTurnWithoutAWinnerIsADraw()
    {
        // Rows of XXOO and OOXX: no line of four and no block in 40 turns.
        int[] Cells(int row, bool crossFirst) =>
            Enumerable.Range(0, 16).Where(c => (c / 2 % 2 == 0) == crossFirst).Select(c => row * 16 + c).ToArray();
        var moves = new System.Collections.Generic.List<int>();
        // Row 7 starts with Cross (7 % 2 == 1), so Cross takes the columns where c / 2 is even (0,
        // 1, 4, 5, 8, 9, 12, 13), giving tiles 112, 113, 116, 117 and so on, while Circle gets
        // 114, 115, 118, 119 and so on. Row 6 swaps the two players, so no two like counters touch
        // in a column. Two full rows and four pairs on row 5 make 16 + 16 + 8 = 40 moves.
        foreach ((int row, int pairs) in new[] { (7, 8), (6, 8), (5, 4) })
        {
            int[] cross = Cells(row, row % 2 == 1), circle = Cells(row, row % 2 == 0);
            for (int i = 0; i < pairs; i++) { moves.Add(cross[i]); moves.Add(circle[i]); }
        }
        string screen = Screen(Short(Tiles(moves.ToArray()).Append("wait 1.5").ToArray()));
        Assert.Contains("Outcome: Draw", screen);
        // Turn 40 is the last turn of the short preset, and with no winner the match ends there as
        // a draw.
        Assert.Contains("Turn Value: 40", screen);
    }

    [Fact]
    public void SidePanelActionsWaitForTheConfirmPrompt()
    {
        string output = Play.Run(null, Short(Tiles(112).Concat(new[]
            { "click Restart", "click Cancel", "wait 0.3", "click Restart", "click Confirm", "wait 0.3", "click Main Menu", "click Confirm", "wait 2.5" }).ToArray()));
        Assert.Contains("Confirm Question", Play.After(output, "click Restart"));
        // The first 'wait 0.3' follows the cancelled Restart, so Cross's counter on 112 is still
        // there.
        Assert.Contains("  X...............", Play.After(output, "wait 0.3"));
        // After the confirmed Restart the match is back at turn 1 with an empty bottom row.
        Assert.Contains("Current Turn Number: 1", Play.After(output, "click Confirm"));
        Assert.Contains("  ................", Play.After(output, "click Confirm"));
        Assert.Contains("== Main Menu ==", Play.LastScreen(output));
    }

    [Fact]
    public void EscapeOpensAndClosesTheOptionsAndTheSidePanelQuits()
    {
        string output = Play.Run(null, Short("key Escape", "wait 0.1", "key Escape", "show", "key Escape", "click Close Options", "key Escape",
            "wait 0.3", "key Escape", "click Quit", "click Confirm", "wait 0.5", "wait 0.2"));
        // The first Escape opens the options, which show the confirmation prompt toggle; the next
        // Escape closes them, so the screen after show has no such line.
        Assert.Contains("[Confirmation Prompt] on", Play.After(output, "wait 0.1"));
        Assert.DoesNotContain("[Confirmation Prompt]", Play.After(output, "show"));
        Assert.Contains("[Confirmation Prompt] on", Play.After(output, "wait 0.3")); // after Close Options one Escape opens them
        Assert.Contains("Game closed.", output);
        // Quit in the side panel, once confirmed, closes the game before the last wait runs.
        Assert.DoesNotContain("> wait 0.2", output);
    }
}
