/*
 * Checks how a match statistic picks its best entries: two values are set through SetValue, then
 * the indexes kept as best are read back for each comparison mode, with a tie keeping both and
 * None keeping none.
 */
using System.Collections.Generic;
using Xunit;
using Statistic = GameOverMenu.MatchStatistic;

public class MatchStatisticTests
{
    private static List<int> Best(Statistic.ComparisonMode mode, int cross, int circle)
    {
        // The statistic is built by hand with room for two values, where index 0 and index 1 are
        // Best's cross and circle arguments.
        var statistic = new Statistic { statisticValues = new int[2], bestValueIndexes = new List<int>(), comparisonMode = mode };
        statistic.SetValue(0, cross);
        statistic.SetValue(1, circle);
        return statistic.bestValueIndexes;
    }

    [Fact]
    public void BestValueFollowsTheComparisonMode()
    {
        Assert.Equal(new[] { 1 }, Best(Statistic.ComparisonMode.Highest, 2, 5));
        Assert.Equal(new[] { 0 }, Best(Statistic.ComparisonMode.Lowest, 2, 5));
        Assert.Equal(new[] { 0, 1 }, Best(Statistic.ComparisonMode.Highest, 3, 3));
        Assert.Empty(Best(Statistic.ComparisonMode.None, 2, 5));
    }
}
