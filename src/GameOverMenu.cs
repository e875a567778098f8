using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Unity.Netcode;

public class GameOverMenu : Menu
{
    /// <summary>
    /// One row of the statistics list: one value per player slot, and the slots whose value is best
    /// under the comparison mode.
    /// </summary>
    public struct MatchStatistic
    {
        public int[] statisticValues;
        public List<int> bestValueIndexes;
        public Measurement measurement;
        public ComparisonMode comparisonMode;
        public bool defaultIsAValidValue;
        public TextMeshProUGUI[] textComponents;
        /// <summary>
        /// Used as the seconds-per-minute and minutes-per-hour divisor when formatting times.
        /// </summary>
        public const int baseNumber = 60;

        /// <summary>
        /// Recomputes the best slots after every write; out-of-range indexes are ignored.
        /// </summary>
        public void SetValue(int index, int value)
        {
            // Validating index
            if (statisticValues.Length == 0 || !(index < statisticValues.Length))
            {
                return;
            }

            // Updating the statistical value
            statisticValues[index] = value;

            if (comparisonMode == ComparisonMode.None)
            {
                return;
            }

            // Updating the highest/lowest values
            bestValueIndexes.Clear();
            // Slot 0 is the starting best, and every tie with it is also recorded, so with equal
            // values, such as 3 and 3, both slots are highlighted.
            bestValueIndexes.Add(0); // Setting the baseline for a best value

            for (int i = 0; i < statisticValues.Length; i++)
            {
                if (bestValueIndexes.Contains(i))
                {
                    continue;
                }

                // Making sure there's more than one best value available, in the event that there's a tie
                if (statisticValues[i] == statisticValues[bestValueIndexes[0]])
                {
                    bestValueIndexes.Add(i);
                    continue;
                }

                // Checking if we need to add a new first best value
                if ((comparisonMode == ComparisonMode.Lowest && statisticValues[i] < statisticValues[bestValueIndexes[0]]) 
                    || (comparisonMode == ComparisonMode.Highest && statisticValues[i] > statisticValues[bestValueIndexes[0]]))
                {
                    // A strictly better value replaces every earlier tie, so for Highest with
                    // values 2 and 5 only slot 1 remains.
                    bestValueIndexes.Clear();
                    bestValueIndexes.Add(i);
                }
            }


        }

        /// <summary>
        /// The order must match the order of the Statistic objects found under this menu, since
        /// these values are used as array indexes.
        /// </summary>
        public enum StatisticType
        {
            Turn, MatchTime, Score, LongestLine, MostPointsInATurn, HighestScoreStreak, HighestBlockStreak, PowerUpsUsed, TimePlaying, AverageTimePerTurn
        }

        public enum ComparisonMode
        {
            None, Lowest, Highest
        }

        public enum Measurement
        {
            Number, Time
        }

        public enum TimeSuffix
        {
            /// <summary>
            /// Count is not a unit; it marks how many units there are, so H is the largest suffix
            /// shown.
            /// </summary>
            S, M, H, Count
        }
    }

    // The game-object that holds a list of all the different match statistics.
    [SerializeField, Tooltip("The game-object that holds a list of all the different match statistics.")]
    private GameObject statisticsList = null;

    // The text that displays victory or defeat at the end of a match.
    [SerializeField, Tooltip("The text that displays victory or defeat at the end of a match.")]
    private TextMeshProUGUI outcomeText = null;

    // The game over menu's forground.
    [SerializeField, Tooltip("The game over menu's forground.")]
    private Image foreground = null;

    // The button that's responsible for closing the game over menu.
    [SerializeField, Tooltip("The button that's responsible for closing the game over menu.")]
    private Button closeButton = null;

    // The text component of the button that's responsible for closing the game over menu.
    [SerializeField, Tooltip("The text component of the button that's responsible for closing the game over menu.")]
    private TextMeshProUGUI closeButtonText = null;
    private string offlineCloseButtonText = "Restart";
    private string onlineCloseButtonText = "Return to the Lobby";

    private MatchStatistic[] matchStatistics = null;
    private Color bestStatisticColour = Color.yellow;

    private GameManager gameManager = null;
    private Animator animator = null;
    private MatchmakingSystem matchmakingSystem = null;

    private bool menuIsVisible = false;

    // The image belonging to the button that shows/hides the game over menu.
    [SerializeField, Tooltip("The image belonging to the button that shows/hides the game over menu.")]
    private Image visibilityButtonImage = null;

    // A sprite of an arrow pointing up.
    [SerializeField, Tooltip("A sprite of an arrow pointing up.")]
    private Sprite arrowUp;

    // A sprite of an arrow pointing down.
    [SerializeField, Tooltip("A sprite of an arrow pointing down.")]
    private Sprite arrowDown;

    public override void Open()
    {
        if (subMenu)
        {
            subMenu.Open();
        }

        ToggleVisibility(true);
        animator.SetBool("GameOver", gameManager.GameOver);
    }

    public override void Close()
    {
        if (subMenu && subMenu.gameObject.activeInHierarchy)
        {
            subMenu.Close();
        }

        animator.SetBool("GameOver", false);
        ToggleVisibility(false);
    }

    public void ToggleVisibility(bool visible)
    {
        // Updating visibility attribute
        menuIsVisible = visible;

        // Animating menu's visibility in and out of the screen
        animator.SetBool("Visible", visible);

        // Displaying apporpriate icon on the visibility toggle button
        if (visible)
        {
            visibilityButtonImage.sprite = arrowUp;
        }
        else
        {
            visibilityButtonImage.sprite = arrowDown;
        }
    }

    public void ToggleVisibility()
    {
        ToggleVisibility(!menuIsVisible);
    }

    /// <summary>
    /// Only score, score streak and block streak are refreshed here, by their positions 2, 5 and 6
    /// in StatisticType; other indexes only trigger a redraw.
    /// </summary>
    public void UpdateMatchStatistic(int statisticIndex)
    {
        if (!(statisticIndex < matchStatistics.Length))
        {
            return;
        }

        switch (statisticIndex)
        {
            case (int)MatchStatistic.StatisticType.Score:

                // Score
                matchStatistics[statisticIndex].SetValue(gameManager.Cross.Index, gameManager.Cross.Score.Value);
                matchStatistics[statisticIndex].SetValue(gameManager.Circle.Index, gameManager.Circle.Score.Value);
                break;

            case (int)MatchStatistic.StatisticType.HighestScoreStreak:

                // Score Streak
                matchStatistics[statisticIndex].SetValue(gameManager.Cross.Index, gameManager.Cross.HighestScoreStreak);
                matchStatistics[statisticIndex].SetValue(gameManager.Circle.Index, gameManager.Circle.HighestScoreStreak);
                break;

            case (int)MatchStatistic.StatisticType.HighestBlockStreak:

                // Block Streak
                matchStatistics[statisticIndex].SetValue(gameManager.Cross.Index, gameManager.Cross.HighestBlockStreak);
                matchStatistics[statisticIndex].SetValue(gameManager.Circle.Index, gameManager.Circle.HighestBlockStreak);
                break;
        }

        // Immediately show statistics if this is meant to be for the end of a game
        if (gameManager.GameOver)
        {
            DrawMatchStatistics();
        }
    }

    public void DisplayMatchOutcome(string winner, Color visibleBackgroundColour)
    {
        // Returning only without a submenu: the outcome is shown even if the menu is already visible
        if (!subMenu)
        {
            return;
        }

        // Open this menu
        Open();

        // Making sure that the background is no longer invisible
        foreground.color = visibleBackgroundColour;

        // Displaying which player won
        if (winner == "Draw")
        {
            outcomeText.text = winner;
        }
        else if (!gameManager.OnlineMatch)
        {
            outcomeText.text = winner + " Wins!";
        }
        else
        {
            // Online, the result is told from the local player's view by comparing names.
            if (winner == gameManager.ChosenPlayer.Name)
            {
                outcomeText.text = "Victory!"; // For online games
            }
            else
            {
                outcomeText.text = "Defeat"; // For online games
            }
        }

        // Synchronising the match duration for the clients
        if (!MatchmakingSystem.IsJoiningClient)
        {
            SetMatchStatistics(gameManager.Turn, (int)gameManager.MatchTime, (int)gameManager.Cross.TimePlaying, (int)gameManager.Circle.TimePlaying,
            (int)gameManager.Cross.AverageTimePerTurn, (int)gameManager.Circle.AverageTimePerTurn,
            gameManager.Cross.LongestScoringLine, gameManager.Circle.LongestScoringLine,
            gameManager.Cross.MostPointsInATurn, gameManager.Circle.MostPointsInATurn,
            gameManager.Cross.PowerUpsUsed, gameManager.Circle.PowerUpsUsed);

            DrawMatchStatistics();
        }
    }

    /// <summary>
    /// Only the host sends its values, so every client shows the same final statistics.
    /// </summary>
    public void MatchEndedRpc()
    {
        if (!MatchmakingSystem.IsHostClient)
        {
            return;
        }

        UpdateStatisticsJoiningClientRpc(gameManager.Turn, (int)gameManager.MatchTime, (int)gameManager.Cross.TimePlaying, (int)gameManager.Circle.TimePlaying,
            (int)gameManager.Cross.AverageTimePerTurn, (int)gameManager.Circle.AverageTimePerTurn, 
            gameManager.Cross.LongestScoringLine, gameManager.Circle.LongestScoringLine,
            gameManager.Cross.MostPointsInATurn, gameManager.Circle.MostPointsInATurn,
            gameManager.Cross.PowerUpsUsed, gameManager.Circle.PowerUpsUsed);
    }

    public void EndMatch()
    {
        if (!gameManager.GameOver)
        {
            return;
        }

        if (!gameManager.OnlineMatch)
        {
            gameManager.ResetGame();
        }
        else
        {
            matchmakingSystem.CloseGameplayScene();
        }
    }

    #region Startup Functions
    protected override void Awake()
    {
        // Setting the 'awake' attribute
        base.Awake();

        FindComponents();
        FindMatchStatistics();

        // Defining the comparison methods for each match statistic
        matchStatistics[(int)MatchStatistic.StatisticType.Turn].comparisonMode = MatchStatistic.ComparisonMode.None;
        matchStatistics[(int)MatchStatistic.StatisticType.MatchTime].measurement = MatchStatistic.Measurement.Time;
        matchStatistics[(int)MatchStatistic.StatisticType.MatchTime].comparisonMode = MatchStatistic.ComparisonMode.None;
        matchStatistics[(int)MatchStatistic.StatisticType.Score].comparisonMode = MatchStatistic.ComparisonMode.Highest;
        matchStatistics[(int)MatchStatistic.StatisticType.LongestLine].comparisonMode = MatchStatistic.ComparisonMode.Highest;
        matchStatistics[(int)MatchStatistic.StatisticType.MostPointsInATurn].comparisonMode = MatchStatistic.ComparisonMode.Highest;
        matchStatistics[(int)MatchStatistic.StatisticType.HighestScoreStreak].comparisonMode = MatchStatistic.ComparisonMode.Highest;
        matchStatistics[(int)MatchStatistic.StatisticType.HighestBlockStreak].comparisonMode = MatchStatistic.ComparisonMode.Highest;
        matchStatistics[(int)MatchStatistic.StatisticType.TimePlaying].measurement = MatchStatistic.Measurement.Time;
        matchStatistics[(int)MatchStatistic.StatisticType.TimePlaying].comparisonMode = MatchStatistic.ComparisonMode.None;
        matchStatistics[(int)MatchStatistic.StatisticType.AverageTimePerTurn].measurement = MatchStatistic.Measurement.Time;
        matchStatistics[(int)MatchStatistic.StatisticType.AverageTimePerTurn].comparisonMode = MatchStatistic.ComparisonMode.None;
        matchStatistics[(int)MatchStatistic.StatisticType.PowerUpsUsed].comparisonMode = MatchStatistic.ComparisonMode.Lowest;
        // With Lowest comparison the smallest count wins, so using no power-ups still counts as
        // best.
        matchStatistics[(int)MatchStatistic.StatisticType.PowerUpsUsed].defaultIsAValidValue = true;
    }

    protected override void Start()
    {
        // Setting the 'start' attribute
        base.Start();

        if (!gameManager.OnlineMatch)
        {
            closeButtonText.text = offlineCloseButtonText;
        }
        else
        {
            closeButtonText.text = onlineCloseButtonText;
        }
    }

    private void FindComponents()
    {
        animator = GetComponent<Animator>();
        gameManager = FindFirstObjectByType<GameManager>();
        matchmakingSystem = FindFirstObjectByType<MatchmakingSystem>();
    }

    /// <summary>
    /// Builds one statistic per distinct parent tagged "Statistic", in the order its text children
    /// appear in the hierarchy.
    /// </summary>
    private void FindMatchStatistics()
    {
        // Locating all text children
        TextMeshProUGUI[] textObjects = GetComponentsInChildren<TextMeshProUGUI>(true);

        // Finding all parent game-objects
        List<GameObject> statParents = new();

        for (int i = 0; i < textObjects.Length; i++)
        {
            // Checking if this text component is attached to an instance of a match statistic
            if (textObjects[i].transform.parent.CompareTag("Statistic") && !statParents.Contains(textObjects[i].transform.parent.gameObject))
            {
                statParents.Add(textObjects[i].transform.parent.gameObject);
            }
        }

        // Defining the total number of statistics available
        matchStatistics = new MatchStatistic[statParents.Count];

        // Setting general data for all statistics available
        for (int i = 0; i < matchStatistics.Length; i++)
        {
            // Two slots, one per player; single-value rows such as turn count and match time only
            // use slot 0.
            matchStatistics[i].statisticValues = new int[2];
            matchStatistics[i].bestValueIndexes = new List<int>();
            matchStatistics[i].comparisonMode = MatchStatistic.ComparisonMode.None;
            matchStatistics[i].textComponents = new TextMeshProUGUI[1];
        }

        // Finding the text components containing each statistic's value
        for (int i = 0; i < matchStatistics.Length; i++)
        {
            TextMeshProUGUI[] childValueTexts = statParents[i].GetComponentsInChildren<TextMeshProUGUI>();
            List<TextMeshProUGUI> valueTexts = new();

            for (int j = 0; j < childValueTexts.Length; j++)
            {
                if (childValueTexts[j].CompareTag("Statistic Value"))
                {
                    valueTexts.Add(childValueTexts[j]);
                }
            }

            for (int j = 0; j < valueTexts.Count; j++)
            {
                // The text array grows to match the number of "Statistic Value" texts; with none
                // found it keeps one empty slot.
                if (valueTexts.Count > matchStatistics[i].textComponents.Length)
                {
                    matchStatistics[i].textComponents = new TextMeshProUGUI[valueTexts.Count];
                }

                matchStatistics[i].textComponents[j] = valueTexts[j];
            }
        }
    }
    #endregion Startup Functions

    private void SetMatchStatistics(int turnNumber, int matchTime, int timePlayingCross, int timePlayingCircle, int averageTimePerTurnCross, int averageTimePerTurnCircle, int longestScoringLineCross, int longestScoringLineCircle, int mostPointsInATurnCross, int mostPointsInATurnCircle, int powerUpsUsedCross, int powerUpsUsedCircle)
    {
        if (matchStatistics == null || matchStatistics.Length == 0)
        {
            return;
        }

        // Player Index values are used directly as slots, so they must be 0 or 1.
        int cross = gameManager.Cross.Index;
        int circle = gameManager.Circle.Index;

        // Setting values that are constant throughout this match
        matchStatistics[(int)MatchStatistic.StatisticType.Turn].SetValue(0, turnNumber);
        matchStatistics[(int)MatchStatistic.StatisticType.MatchTime].SetValue(0, matchTime);
        matchStatistics[(int)MatchStatistic.StatisticType.LongestLine].SetValue(cross, longestScoringLineCross);
        matchStatistics[(int)MatchStatistic.StatisticType.LongestLine].SetValue(circle, longestScoringLineCircle);
        matchStatistics[(int)MatchStatistic.StatisticType.MostPointsInATurn].SetValue(cross, mostPointsInATurnCross);
        matchStatistics[(int)MatchStatistic.StatisticType.MostPointsInATurn].SetValue(circle, mostPointsInATurnCircle);
        matchStatistics[(int)MatchStatistic.StatisticType.TimePlaying].SetValue(cross, timePlayingCross);
        matchStatistics[(int)MatchStatistic.StatisticType.TimePlaying].SetValue(circle, timePlayingCircle);
        matchStatistics[(int)MatchStatistic.StatisticType.AverageTimePerTurn].SetValue(cross, averageTimePerTurnCross);
        matchStatistics[(int)MatchStatistic.StatisticType.AverageTimePerTurn].SetValue(circle, averageTimePerTurnCircle);

        // Setting values that may or may not be constant throughout this match
        matchStatistics[(int)MatchStatistic.StatisticType.PowerUpsUsed].SetValue(cross, powerUpsUsedCross);
        matchStatistics[(int)MatchStatistic.StatisticType.PowerUpsUsed].SetValue(circle, powerUpsUsedCircle);

        // Making sure that the host client already has access to this data
        if (!MatchmakingSystem.IsJoiningClient)
        {
            matchStatistics[(int)MatchStatistic.StatisticType.Score].SetValue(cross, gameManager.Cross.Score.Value);
            matchStatistics[(int)MatchStatistic.StatisticType.Score].SetValue(circle, gameManager.Circle.Score.Value);
            matchStatistics[(int)MatchStatistic.StatisticType.HighestScoreStreak].SetValue(cross, gameManager.Cross.HighestScoreStreak);
            matchStatistics[(int)MatchStatistic.StatisticType.HighestScoreStreak].SetValue(circle, gameManager.Circle.HighestScoreStreak);
            matchStatistics[(int)MatchStatistic.StatisticType.HighestBlockStreak].SetValue(cross, gameManager.Cross.HighestBlockStreak);
            matchStatistics[(int)MatchStatistic.StatisticType.HighestBlockStreak].SetValue(circle, gameManager.Circle.HighestBlockStreak);
        }
    }

    private void DrawMatchStatistics()
    {
        if (matchStatistics == null || matchStatistics.Length == 0)
        {
            return;
        }

        // Drawing each statistic
        for (int i = 0; i < matchStatistics.Length; i++)
        {
            for (int j = 0; j < matchStatistics[i].textComponents.Length; j++)
            {
                // A row with more value texts than its two slots would read past the values array.
                float value = matchStatistics[i].statisticValues[j];

                // Checking if this statistic should be displayed as time or a normal number
                if (matchStatistics[i].measurement == MatchStatistic.Measurement.Time)
                {
                    MatchStatistic.TimeSuffix timeSuffix = MatchStatistic.TimeSuffix.S;

                    // Converting the value to other measurements
                    for (int k = 0; k < (int)MatchStatistic.TimeSuffix.Count - 1; k++)
                    {
                        if (value >= MatchStatistic.baseNumber)
                        {
                            value /= MatchStatistic.baseNumber;

                            if ((int)timeSuffix < (int)MatchStatistic.TimeSuffix.Count - 1)
                            {
                                timeSuffix++;
                            }
                        }
                    }

                    // Formatting the statistic
                    string format = (value - (int)value > 0f) ? "F2" : "F0";

                    // Displaying the statistic
                    matchStatistics[i].textComponents[j].text = value.ToString(format) + " " + timeSuffix.ToString();
                }
                else
                {
                    // Displaying the statistic
                    matchStatistics[i].textComponents[j].text = value.ToString();
                }

                // Displaying all statistical values using a nuetral colour
                matchStatistics[i].textComponents[j].color = Color.white;
            }

            // Checking if this statistic doesn't have a comparison method
            if (matchStatistics[i].comparisonMode == MatchStatistic.ComparisonMode.None)
            {
                continue;
            }

            // Displaying this statistic as better
            for (int j = 0; j < matchStatistics[i].bestValueIndexes.Count; j++)
            {
                int index = matchStatistics[i].bestValueIndexes[j];
                matchStatistics[i].textComponents[index].color = bestStatisticColour;                
            }

            // Hiding the edge case where the highest score was 0 and no player has it
            if (matchStatistics[i].bestValueIndexes.Count <= 0)
            {
                // Highlight all statistics for this turn as equal
                for (int j = 0; j < matchStatistics[i].textComponents.Length; j++)
                {
                    matchStatistics[i].textComponents[j].color = bestStatisticColour;
                }
            }
        }
    }

    #region RPCs
    [ClientRpc]
    private void UpdateStatisticsJoiningClientRpc(int turnNumber, int matchTime, int timePlayingCross, int timePlayingCircle, int averageTimePerTurnCross, int averageTimePerTurnCircle, int longestScoringLineCross, int longestScoringLineCircle, int mostPointsInATurnCross, int mostPointsInATurnCircle, int powerUpsUsedCross, int powerUpsUsedCircle)
    {
        // Exiting the method if this is applicable to the host client too
        if (MatchmakingSystem.IsHostClient)
        {
            return;
        }

        // Updating the statistical values for this client
        SetMatchStatistics(turnNumber, matchTime, timePlayingCross, timePlayingCircle, averageTimePerTurnCross, averageTimePerTurnCircle, longestScoringLineCross, longestScoringLineCircle, mostPointsInATurnCross, mostPointsInATurnCircle, powerUpsUsedCross, powerUpsUsedCircle);
        DrawMatchStatistics();
    }
    #endregion RPCs
}
