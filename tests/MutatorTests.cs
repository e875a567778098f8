using System;
using System.Linq;
using Xunit;

/// <summary>Mutators and power-ups through the start program, and the power-up rules.</summary>
public class MutatorTests
{
    /// <summary>A local match (medium: 18 columns, 9 rows, bottom row 144–161) with a mutator preset and further settings.</summary>
    private static string Match(string preset, string[] settings, params string[] then) =>
        Play.Run(null, new[] { "click Play", "click Local Match", "set Mutator Preset " + preset }.Concat(settings)
            .Concat(new[] { "click Play Local", "wait 2.5" }).Concat(then).ToArray());

    private static string[] Wheel(string option) =>
        new[] { "mouse 960 540", "rightdown", option switch { "Bridge Gap" => "mouse 960 620", "Bomb" => "mouse 880 490", _ => "mouse 1040 490" }, "rightup" };

    [Fact]
    public void FloatingBlocksFillTheSetShareOfTilesOnceTheGridIsOpen()
    {
        string output = Match("Obstacles", new[] { "set Floating Blocks Percentage 20" });
        string screen = Play.LastScreen(output);
        Assert.Contains("[buttons] Restart, Main Menu, Quit, Toggle Results, Floating Blocks Toggle [on]", screen);
        Assert.Contains("Floating Blocks Percentage Value: 20%", screen);
        Assert.Equal(162 * 20 / 100, string.Concat(Play.Rows(screen)).Count(c => c == '#'));
    }

    [Fact]
    public void StrongGravityDropsTheBlocksAndAHeavierCounterSquashesOneAndScoresWhereItLands()
    {
        // Rocky start: 12% blocks under strong gravity. Cross squashes the blocks at 145 and (twice) 148 to finish 145–148.
        string output = Match("RockyStart", new string[0], "wait 1.5", "click Tile 146", "click Tile 153", "click Tile 147", "click Tile 157",
            "click Tile 127", "wait 2.5", "click Tile 135", "click Tile 112", "wait 2.5");
        string[] start = Play.Rows(Play.After(output, "wait 1.5"));
        Assert.Equal(19, string.Concat(start).Count(c => c == '#'));
        Assert.All(Enumerable.Range(0, 8 * 18).Where(i => start[i / 18][i % 18] == '#'), i => Assert.Equal('#', start[i / 18 + 1][i % 18]));
        Assert.Equal("##XX#####O###O####", Play.Rows(Play.After(output, "click Tile 157"))[8]);
        string squash = Play.After(output, "click Tile 127");
        Assert.Contains("[sounds] Squash", squash);
        Assert.Contains("[effects] Squash Effect", squash);
        string screen = Play.LastScreen(output);
        Assert.Equal("#XXXX####O###O####", Play.Rows(screen)[8]);
        Assert.Contains("Cross Score: 4", screen);
    }

    [Fact]
    public void WithoutGravityAPowerUpSpawnsAfterEachTurnAndSlidesDownATileAtEachTurnEnd()
    {
        string output = Match("Obstacles", new[] { "set Bridge Gap Spawn Chance 100" }, "click Tile 144", "wait 1", "click Tile 145", "wait 1");
        Assert.Equal('G', Play.Rows(Play.After(output, "wait 1"))[7][12]);
        string[] rows = Play.Rows(Play.LastScreen(output));
        Assert.Equal("XO.....G..#.G.....", rows[8]);
        Assert.Equal('-', rows[7][12]);
    }

    [Fact]
    public void ACollectedBridgeGapIsSelectedOnTheWheelAndTethersACounterInAGap()
    {
        // Weak gravity: the bridge gaps fall; Circle collects one at 126 and a second at 108, then bridges 147.
        string output = Match("All", new[] { "set Bridge Gap Spawn Chance 100" }, new[] { 144, 145, 146, 126, 148, 108, 150 }
            .SelectMany(t => new[] { "click Tile " + t, "wait 2" }).Concat(Wheel("Bridge Gap")).Concat(new[] { "click Tile 147", "hover Tile 147" }).ToArray());
        Assert.Contains("[icons] Circle Bridge Gap Icon", Play.After(output, "click Tile 126"));
        Assert.Contains("  O#----", Play.After(output, "click Tile 108"));
        string wheel = Play.After(output, "rightdown");
        Assert.Contains("Fling Toggle [on], Bridge Gap Option\n", wheel);
        Assert.Contains("[wheel] Bridge Gap Option at 960 620, Bomb Option at 880 490, Fling Option at 1040 490", wheel);
        string selected = Play.After(output, "rightup");
        Assert.Contains("[icons] pointer shows Bridge Gap Icon, Circle Bridge Gap Icon", selected);
        // Only tiles with a counter (not a power-up) or the edge on both sides are lit: 7 between two blocks, 147 and 149.
        string[] rows = Play.Rows(selected);
        Assert.Equal(new[] { 7, 147, 149 }, Enumerable.Range(0, 162).Where(i => rows[i / 18][i % 18] == '.'));
        string used = Play.After(output, "click Tile 147");
        Assert.Contains("[sounds] Bridge Gap Sound\n  [effects] Bridge Gap Effect", used);
        Assert.DoesNotContain("[icons]", used); // the second bridge gap only took the first one's place: one use spends it
        Assert.StartsWith("XOXOX", Play.Rows(used)[8]);
        Assert.Contains("Counter Tethered: Tethered: True", Play.LastScreen(output));
    }

    [Fact]
    public void ABombClearsACrossAtTheEdgeAndAFlingThrowsAWeakCounterAwayFromThePointer()
    {
        // Weak gravity, no bridge gaps: a fling lands at 157 after turn 4 and a bomb at 130 after turn 6.
        string output = Match("All", new[] { "set Bridge Gap Spawn Chance 0" }, new[] { 144, 145, 146, 147, 148, 149, 130, 157 }
            .SelectMany(t => new[] { "click Tile " + t, "wait 1.5" }).Concat(Wheel("Bomb")).Concat(new[] { "click Tile 148", "wait 2" })
            .Concat(Wheel("Fling")).Concat(new[] { "click Tile 154", "mouse 1410 180", "click Tile 157", "wait 3" }).ToArray());
        string collected = Play.After(output, "click Tile 157");
        Assert.Contains("[icons] Cross Bomb Icon, Circle Fling Icon", collected);
        Assert.Equal('.', Play.Rows(collected)[7][13]); // Circle's counter took the collected fling's tile at once
        string bombed = Play.After(output, "click Tile 148", 2);
        Assert.Contains("[icons] Circle Fling Icon\n  [sounds] Bomb Sound\n  [effects] Bomb Effect", bombed);
        string[] rows = Play.Rows(bombed);
        // The cleared tiles follow the usual rule at once: the emptied bottom row is lit, the tile over 148 greyed.
        Assert.Equal("XOX.......#..O....", rows[8]);
        Assert.Equal('-', rows[7][4]);
        // Under weak gravity a (strong) block can't be flung; Circle's counter flies left from the pointer and lands on 155.
        Assert.Contains("Tile 154 can't be pressed now.", output);
        string flung = Play.After(output, "click Tile 157", 2);
        Assert.Contains("[sounds] Fling Sound\n  [effects] Fling Effect", flung);
        Assert.DoesNotContain("[icons]", flung);
        string screen = Play.LastScreen(output);
        Assert.Equal("XOX.......#O......", Play.Rows(screen)[8]);
        Assert.Contains("Current Turn Number: 11", screen);
    }

    [Fact]
    public void SpawnChanceOfZeroNeverAndHundredAlwaysButNeverTwiceForOnePlayer()
    {
        var power = new BombMutator();
        for (int i = 0; i < 200; i++) Assert.False(power.ShouldSpawn(true, 0, i % 2));
        for (int i = 0; i < 200; i++) Assert.True(power.ShouldSpawn(true, 100, i % 2));
        Assert.False(power.ShouldSpawn(true, 100, 1));
        Assert.False(power.ShouldSpawn(false, 100, 0));
    }
}
