using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Netcode;
using UnityEngine;

public class Solutions : NetworkBehaviour
{
    /// <summary>
    /// Stores all data for a single scoring line.
    /// </summary>
    public struct ScoringLine
    {
        /// <summary>
        /// The indexes of the tiles that create the scoring line.
        /// </summary>
        public List<int> tileIndexes;

        /// <summary>
        /// The type of score to add.
        /// </summary>
        public ScoreTypes scoreType;

        /// <summary>
        /// The player who will receive the points. Prevents having to assign points right away on the same turn that created the points.
        /// </summary>
        public Player scorer;

        /// <summary>
        /// If <see cref="scoreType"/> is <see cref="ScoreTypes.BlockedLine"/>, this will be the index of the tile that had a counter causing the end of a scoring line.
        /// </summary>
        public int blockIndex;

        /// <summary>
        /// Default constructor #1, for custom scorers.
        /// </summary>
        /// 
        /// <param name="tileIndexes"> <inheritdoc cref="tileIndexes" path="/summary"/> </param>
        /// <param name="scoreType"> <inheritdoc cref="scoreType" path="/summary"/> </param>
        /// <param name="scorer"> <inheritdoc cref="scorer" path="/summary"/> </param>
        /// <param name="blockIndex"> <inheritdoc cref="blockIndex" path="/summary"/> </param>
        public ScoringLine(List<int> tileIndexes, ScoreTypes scoreType, Player scorer, int blockIndex)
        {
            this.tileIndexes = tileIndexes;
            this.scoreType = scoreType;
            this.scorer = scorer;
            this.blockIndex = blockIndex;
        }
    }

    /// <summary>
    /// A determinant on whether a scoring line was blocked or not. Each type awards points slightly differently.
    /// </summary>
    public enum ScoreTypes
    {
        ScoringLine,
        BlockedLine,
        AdditionalPoints, // "+1 POINT!" popup.
    }

    /// <summary>
    /// Determines when the game can advance to the next phase.
    /// <para/>
    /// A return value of <see langword="true"/> allows the game to wait Y seconds before advancing to the next phase.
    /// </summary>
    public bool ScoresCalculated { get; private set; } = true;

    /// <summary>
    /// The amount of points required within a straight line to reward a point to the player.
    /// </summary>
    private const int scoreThreshold = 4;

    /// <summary>
    /// The string name of the "cross" counter type.
    /// </summary>
    private const string crossTag = "Cross";

    /// <summary>
    /// The string name of the "circle" counter type.
    /// </summary>
    private const string circleTag = "Circle";

    [SerializeField] private Sprite circleHighlighted = null;
    [SerializeField] private Sprite crossHighlighted = null;

    /// <summary>
    /// A list of counters which will have their scores checked for when they are finished moving. Storing them here helps with accessing the counters and allows for sorting based on priority.
    /// </summary>
    private List<Counter> uncheckedCounters = new List<Counter>();

    /// <summary>
    /// All scores which have been awarded so far, along with the tile indexes that were used to generate them.
    /// </summary>
    private List<ScoringLine> scoringLines = new List<ScoringLine>();

    /// <summary>
    /// A list of all of the sequences of tile IDs which a scoring line has already been awarded for.
    /// </summary>
    private List<int[]> allRegisteredScoringIndexes = new List<int[]>();

    /// <summary>
    /// A count that determines whether to wait before exiting the process of checking all counters.
    /// </summary>
    private int delayBeforeExitingEarly = 0;

    /// <summary>
    /// The VFX to play next to a counter when points are scored.
    /// </summary>
    [SerializeField, Tooltip("The VFX to play next to a counter when points are scored.")] private GameObject pointsVFX = null;

    /// <summary>
    /// The VFX to play next to a counter that has blocked a potential scoring line.
    /// </summary>
    [SerializeField, Tooltip("The VFX to play next to a counter that has blocked a potential scoring line.")] private GameObject blockedScoringLineVFX = null;

    /// <summary>
    /// Reference to the <see cref="GameManager"/>.
    /// </summary>
    private GameManager gameManager = null;

    /// <summary>
    /// Reference to the gameplay canvas, the parent of the FX assets.
    /// </summary>
    private Canvas gameplayCanvas = null;

    /// <summary>
    /// Required method to derive when a counter that is placed successfully creates a line (or lines) of identical counters, on all eight axis.
    /// </summary>
    /// <param name="tile"> The tile that had a counter placed on it. </param>
    public void CalculateScores(Tile tile, bool registerBlocking)
    {
        // if client is a non-networked client, break out of function early.
        if (MatchmakingSystem.IsJoiningClient)
        {
            // Joining clients never compute scores; the host does, and sends effects to them
            // through PointsScoredNonHostClientRpc.
            return;
        }

        // if selected tile does not have a counter in it or the counter in the tile is not active, do not continue.
        if (!tile || !tile.AssignedCounter || !tile.AssignedCounter.IsActive.Value || 
            (!tile.AssignedCounter.CompareTag(crossTag) && !tile.AssignedCounter.CompareTag(circleTag)))
        {
            return;
        }
        
        // if any counters are currently moving or there are counters to check and this counter was not placed by a player (eg. when it was placed previously by a power-up),
        // then the counter placed should be saved for when the counters have finished moving around.
        if (Counter.AreAnyCountersMoving || uncheckedCounters.Count > 0 && !uncheckedCounters.Contains(tile.AssignedCounter))
        {
            if (!uncheckedCounters.Contains(tile.AssignedCounter))
            { 
                // save reference to the counter to find the scores for once they're done moving.
                uncheckedCounters.Add(tile.AssignedCounter);

                // Kept false until CheckUncheckedCounters empties the queue, which is what
                // WaitForScoresToCalculate polls.
                ScoresCalculated = false;
            }
        }
        else
        {
            Tile.AdjacentTile[] solutionTileDirections = new Tile.AdjacentTile[]
            {
                // the top-down lines.
                tile.UpLeft,
                tile.Up,
                tile.UpRight,
                tile.Left
            };

            // Only four of the eight directions are walked, because GetScoringIndexes also
            // searches the opposite direction, so each axis is covered once.
            foreach (Tile.AdjacentTile tileDirection in solutionTileDirections)
            {
                // FIRST - determine if there is a scoring line in the direction of the tile away from the tile which was pressed, and which counter type is in the scoring line.
                TryAddNewScore(tileDirection.id, gameManager.Tiles[tile.Index].AssignedCounter.tag, registerBlocking, ref tile);

                // if blocking scoring lines have been told not to register, then skip it.
                if (!registerBlocking)
                    continue;

                // SECOND - determine if there is a scoring line being blocked by the counter placed in the direction of the tile away from the tile which was pressed, and which counter type is in the scoring line.
                // The "blocking" tag results in awarding a point to the player who owns the counter that caused the block.
                TryAddNewScore(tileDirection.id, gameManager.Tiles[tile.Index].AssignedCounter.tag == crossTag ? circleTag : crossTag, registerBlocking, ref tile);
            }

            // THIRD - determine if any scoring lines have been found.
            if (uncheckedCounters.Count > 0 && tile.AssignedCounter != uncheckedCounters.Last())
            {
                // While queued counters remain, awarding is held back until the last counter in
                // the queue is checked, so lines found by earlier counters stay in scoringLines
                // and are paid out together.
                return;
            }
            
            // if any scoring lines have been found, increment the score of the player who owns the counter assigned to the tile.
            foreach (ScoringLine scoringLine in scoringLines)
            {
                // A straight line is worth one point per counter in it, so a line of five pays
                // five; a blocked line or any other type pays a flat one.
                int noOfPointsToAward = scoringLine.scoreType == ScoreTypes.ScoringLine ? scoringLine.tileIndexes.Count : 1;

                // indicate the score type and add onto the current score of the player who owns the counter in the tile.
                scoringLine.scorer.ScorePoints((int)scoringLine.scoreType, noOfPointsToAward);

                foreach (int scoringIndex in scoringLine.tileIndexes)
                {
                    if (scoringLine.scoreType == ScoreTypes.ScoringLine)
                    {
                        // if a counter does not exist in the tile, move on to the next tile index.
                        if (!gameManager.Tiles[scoringIndex].AssignedCounter)
                            continue;

                        // flag the counter as being scored and highlight the counter.
                        gameManager.Tiles[scoringIndex].AssignedCounter.Scoring(true);
                        gameManager.Tiles[scoringIndex].AssignedCounter.HighlightCounter(true);

                        OnScoreVFX((int)scoringLine.scoreType, scoringIndex);

                        // Disable counter colliders.
                        Counter.DeactivateAllPlayerCounters();
                    }
                    // blocked lines grant only one point and play one FX: at the position of the blocking counter.
                    else
                    {
                        // spawn VFX at position of the counter that blocked a scoring line.
                        OnScoreVFX((int)scoringLine.scoreType, scoringLine.blockIndex);
                        // Only one effect is wanted per blocked line, so the loop stops after the
                        // first index instead of walking every tile in it.
                        break;
                    }
                }
            }

            // clear the list after points have been awarded.
            scoringLines.Clear();
            // Both lists are cleared together; clearing only one would either repay old lines or
            // leave stale sequences that wrongly block new lines next turn.
            allRegisteredScoringIndexes.Clear();
        }
    }

    /// <summary>
    /// Checks for counters to calculate scores for after all counters have finished moving.
    /// </summary>
    public void CheckUncheckedCounters()
    {
        // counters are still moving, so offload checking to CalculateScores.
        if (Counter.AreAnyCountersMoving || uncheckedCounters.Count == 0)
        {
            return;
        }

        // sort all of the unchecked counters by their parent tile's index.
        uncheckedCounters = uncheckedCounters.OrderBy(x => x.ParentTile.Index).ToList();

        // go through all the counters and determine if any scoring lines have been created.
        foreach (Counter counter in uncheckedCounters)
        {
            // Called with the queue still full, so each call takes the CalculateScores branch that
            // only collects lines; payout happens on the call for the last counter in the list.
            CalculateScores(counter.ParentTile, true);
        }
        
        // clear the list which acts as the reference to the counters which did not check for potential scores.
        uncheckedCounters.Clear();

        ScoresCalculated = true;
    }

    /// <summary>
    /// Call this function to wait for this class to finish awarding points. Useful for waiting for points to be awarded from power-up activation.
    /// </summary>
    /// <returns></returns>
    public async Task WaitForScoresToCalculate()
    {
        int timesWaited = 0;
        // Waits up to ten two-second rounds (about 20 seconds) for scores, but keeps waiting with
        // no limit while any counter is still moving.
        while (!ScoresCalculated && timesWaited < 10 || Counter.AreAnyCountersMoving)
        {
            await Task.Delay(2000);

            // if scores have not been calculated and a counter is moving, then restart the scoring delay countdown.
            if (Counter.AreAnyCountersMoving)
            {
                // Skipping the increment means time spent waiting on moving counters does not
                // count towards the ten-round limit.
                continue;
            }

            timesWaited++;
        }
    }

    /// <summary>
    /// Call this function to wait until the counter is no longer awarding points. Useful for waiting for the Solutions class to send out a "finished" response.
    /// </summary>
    /// <returns></returns>
    public async Task WaitForDelay()
    {
        // Counts spawned effects and power-ups still in use; it is raised and lowered in pairs by
        // IncreaseDelay and DecreaseDelay, so an effect that is never destroyed keeps this loop
        // waiting.
        while (delayBeforeExitingEarly > 0)
        {
            await Task.Delay(1000);
        }
    }

    /// <summary>
    /// A function that is invoked by the <see cref="GameManager"/>'s <see cref="GameManager.ResetBoard"/> function, which resets any leftover data from a previous match.
    /// </summary>
    public void MatchResetCallback()
    {
        scoringLines.Clear();
        uncheckedCounters.Clear();
        allRegisteredScoringIndexes.Clear();
        // Reset to true so a new match does not begin waiting on scores left pending from the old
        // one.
        ScoresCalculated = true;
    }

    /// <summary>
    /// Searches for scoring lines downwards from the tile which was pressed.
    /// </summary>
    /// <param name="pressedTileIndex"> The first position in the line to search down to. Is the position that the counter was placed out from. </param>
    /// <param name="searchDirection"> The tile ID to search in. This will be used on both ends of the line of counters (if applicable), and work out a scoring line if there is one. </param>
    /// <param name="scoringIndexes"> Reference to the list of counters which creates the scoring line, if one has been found. </param>
    /// <param name="foundDifferentCounter"> When the function ends, this boolean value determines whether the function encountered a different counter while searching for scoring lines. </param>
    /// <param name="counterToSearchFor"> Which tag to check for - this is the lynchpin for scoring lines, as the tag can be an opposing counter, and allow for creation of scores via covering another counter's line and allowing it to end prematurely. </param>
    private void GetScoringIndexes(int pressedTileIndex, Tile.TileID searchDirection, out List<int> scoringIndexes,
        out bool foundDifferentCounter, bool registerBlocking, string counterToSearchFor)
    {
        // get the farthest-left, far-right, or bottom-most counter from the index of the tile pressed.
        int firstIndex = LastIndexInLine(pressedTileIndex, searchDirection, counterToSearchFor);

        // switch to reciprocal search direction
        Tile.TileID reciprocalDirection = searchDirection;
        // Only the four upward directions and Left have an opposite mapped here; any other value
        // is left unchanged, so the second search runs the same way as the first.
        if (searchDirection == Tile.TileID.UpLeft)
            reciprocalDirection = Tile.TileID.DownRight;
        else if (searchDirection == Tile.TileID.Up)
            reciprocalDirection = Tile.TileID.Down;
        else if (searchDirection == Tile.TileID.UpRight)
            reciprocalDirection = Tile.TileID.DownLeft;
        else if (searchDirection == Tile.TileID.Left)
            reciprocalDirection = Tile.TileID.Right;

        // If no second search runs, the line ends at the pressed tile itself.
        int secondIndex = pressedTileIndex;
        // check to see if there's another counter in the opposite direction.
        if (reciprocalDirection >= 0 && reciprocalDirection < Tile.TileID.Count)
        {
            secondIndex = LastIndexInLine(pressedTileIndex, reciprocalDirection, counterToSearchFor);
        }

        // create a list of counters that have been encountered to create the scoring line (if the tile has a counter assigned to it).
        AggregateCounters(firstIndex, secondIndex, reciprocalDirection, registerBlocking, out foundDifferentCounter, out scoringIndexes, counterToSearchFor);
    }

    /// <summary>
    /// Starts at a single tile, and searches down the line until it finds the last tile in that direction that has an active counter assigned to it.
    /// </summary>
    /// <param name="startIndex"> The index of the first tile to start searching from. </param>
    /// <param name="endIndex"> The index of the last tile to search at. </param>
    /// <param name="searchDirection"> The direction to search for each consecutive counter's directional sibling in. </param>
    /// <param name="foundDifferentCounter"> If the scoring line encounters a counter of a different type, this boolean will be set to true. </param>
    /// <param name="scoringIndexes"> A list of indexes that have an active counter with a matching tag assigned to it. </param>
    /// <param name="counterToSearchFor"> Which tag to check for - this is the lynchpin for scoring lines, as the tag can be an opposing counter, and allow for creation of scores via covering another counter's line and allowing it to end prematurely. </param>
    private void AggregateCounters(int startIndex, int endIndex, Tile.TileID searchDirection, bool registerBlocking, out bool foundDifferentCounter, out List<int> scoringIndexes, string counterToSearchFor)
    {
        // The walk runs from the far end found in searchDirection back through the pressed tile to
        // the far end in the opposite direction, so the list is ordered end to end.
        scoringIndexes = new List<int>();

        // acquire the first counter in the line.
        Counter startCounter = gameManager.Tiles[startIndex].AssignedCounter;

        // add the index of the first counter to arrays.
        scoringIndexes.Add(startCounter.ParentTile.Index);

        // Initialise latest counter before iterating down the tile list.
        Counter latestCounter = gameManager.Tiles[startIndex].AssignedCounter;

        // if the first counter has the search tag, preset boolean to true.
        foundDifferentCounter = startCounter.tag != counterToSearchFor;

        // get the top-down appropriate adjacent tile reference, and cache for readability.
        Tile.AdjacentTile searchDirectionTile = gameManager.Tiles[startIndex].AdjacentTiles[(int)searchDirection];

        // while the selected counter is not the last in the scoring line, alias the next tile into the search direction tile variable in preperation for the next loop.
        while (latestCounter.ParentTile.Index != endIndex)
        {
            // if the tile doesn't exist, or there is no counter assigned to the tile, break out of the function.
            if (!searchDirectionTile.tile || !searchDirectionTile.tile.AssignedCounter || !searchDirectionTile.tile.AssignedCounter.IsActive.Value)
                break;

            // if the tile has a counter that doesn't match the search tag, break out of the function.
            if (!searchDirectionTile.tile.AssignedCounter.CompareTag(counterToSearchFor))
            {
                // If the flag passed with this function to register blocking lines is false, or if a different counter has already been found in this search,
                // then break out of the function here and skip the blocking line detection.
                if (!registerBlocking || foundDifferentCounter)
                {
                    break;
                }

                // When blocking is registered, one counter of the other tag is let into the line
                // and marks it as blocked; a second one ends the line.
                foundDifferentCounter = true;
            }

            // add the tile and counter to their respective lists.
            scoringIndexes.Add(searchDirectionTile.tile.AssignedCounter.ParentTile.Index);

            // Replace the latest counter in the scoring line cache
            latestCounter = searchDirectionTile.tile.AssignedCounter;

            // and overwrite the current tile obj to be one tile further in the linear direction, for the next loop.
            searchDirectionTile = gameManager.Tiles[searchDirectionTile.index].AdjacentTiles[(int)searchDirection];
        }
    }

    /// <summary>
    /// Searches for the last counter in a line from a <paramref name="startingIndex"/> in the direction specified by <paramref name="searchDirection"/>.
    /// <para/>
    /// At any point a tile does not have a counter, or has an inactive/non-existent counter, the function returns (by <paramref name="startingIndex"/>'s <see cref="Counter.ParentTile"/> .<see cref="Tile.Index"/>
    /// </summary>
    /// <param name="startingIndex"> The index of the first counter to begin the search inline searching from. </param>
    /// <param name="searchDirection"> The direction to search for lines of counters in. </param>
    /// <param name="counterToSearchFor"> The string tag of the <see cref="Counter"/> type to search for. </param>
    /// <returns> The index of the last counter in the scoring line. </returns>
    private int LastIndexInLine(int startingIndex, Tile.TileID searchDirection, string counterToSearchFor)
    {
        Counter startingCounter = gameManager.Tiles[startingIndex].AssignedCounter;
        Tile.AdjacentTile searchDirectionTile = startingCounter.ParentTile.AdjacentTiles[(int)searchDirection];

        // keep searching in the specified direction until the tile has no counter, or an inactive counter, or the counter is of a different type.
        while (searchDirectionTile.tile != null)
        {
            // if the tile doesn't exist, or there is no counter assigned to the tile, break out of the function.
            if (!searchDirectionTile.tile || !searchDirectionTile.tile.AssignedCounter || !searchDirectionTile.tile.AssignedCounter.IsActive.Value)
                break;

            // if the tile has a counter that doesn't match the search tag, break out of the function.
            if (!searchDirectionTile.tile.AssignedCounter.CompareTag(counterToSearchFor))
                break;

            // The last matching counter is tracked, so the return value is the starting tile when
            // the very first neighbour does not match.
            startingCounter = searchDirectionTile.tile.AssignedCounter;
            searchDirectionTile = gameManager.Tiles[searchDirectionTile.index].AdjacentTiles[(int)searchDirection];
        }

        // return the index of the last counter in the direction specified. If it was the only counter found, this is the index of startingCounter.
        return startingCounter.ParentTile.Index;
    }

    /// <summary>
    /// Called when something has stopped awarding/announcing points, such as a destroyed FX or a resolved power-up.
    /// </summary>
    private void DecreaseDelay()
    {
        delayBeforeExitingEarly--;
    }

    /// <summary>
    /// Function to call when a scoring line is established. Spawns the points VFX at the counter, and additionally the blocked line VFX if a <paramref name="scoreType"/>
    /// of <see cref="ScoreTypes.BlockedLine"/> is passed as the parameter. The <paramref name="scoreType"/> <see cref="int"/> is cast to a <see cref="ScoreTypes"/> <see langword="enum"/> and cases are here.
    /// </summary>
    /// <param name="scoreType"> The type of score which has been found, to determine VFX for the scoring positions. </param>
    /// <param name="tileIndex"> The index of the tile which needs to spawn an effect. This can be the last counter in a scoring line as well as blocking counters. </param>
    private void OnScoreVFX(int scoreType, int tileIndex)
    {
        // Return if there is no counter, which likely means that the client's game state is not synced with the host's game state.
        if (gameManager.Tiles[tileIndex]?.AssignedCounter == null)
        {
            return;
        }

        // Only the host sends the RPC; the receiving handler returns on the host, so each effect
        // plays once on every machine.
        if (MatchmakingSystem.IsHostClient)
        {
            // pass first argument through to other non-host client to play VFX.
            PointsScoredNonHostClientRpc(scoreType, tileIndex);
        }

        // The points effect sits half a tile up and right of the counter and one unit towards the
        // camera so it draws in front of the board.
        Vector3 spawnPos = gameManager.Tiles[tileIndex].AssignedCounter.transform.position + Vector3.back + (Vector3.up + Vector3.right) * 0.5f;

        switch (scoreType)
        {
            // straight line
            case (int)ScoreTypes.ScoringLine:
                {
                    // spawn the points VFX next to the scoring counter.
                    SpawnFX(pointsVFX, spawnPos);
                }
                break;

            // blocked line
            case (int)ScoreTypes.BlockedLine:
                {
                    // spawn VFX at the blocking counter.
                    SpawnFX(pointsVFX, spawnPos);

                    // spawn the blocked line VFX on the blocking counter.
                    SpawnFX(blockedScoringLineVFX, gameManager.Tiles[tileIndex].AssignedCounter.transform.position + Vector3.back);
                }
                break;

            // any other type plays the normal points VFX.
            default:
                {
                    SpawnFX(pointsVFX, spawnPos);
                }
                break;
        }
    }

    /// <summary>
    /// Calls the OnScoreVFX function in an RPC to trigger scoring line VFX for clients that do not own the GameManager gameObject.
    /// </summary>
    [ClientRpc]
    private void PointsScoredNonHostClientRpc(int scoreType, int tileIndex)
    {
        // The host has already played the effect before sending, so it must not play it a second
        // time.
        if (MatchmakingSystem.IsHostClient)
        {
            return;
        }

        // non-host clients play the VFX locally.
        OnScoreVFX(scoreType, tileIndex);
    }

    /// <summary>
    /// Determines if a <paramref name="searchDirection"/> and <paramref name="counterToSearchFor"/> pairing has given the player any points, and if so, awards them.
    /// </summary>
    /// <param name="searchDirection">The <see cref="Tile.TileID"/> direction to pass as the search direction in computation.</param>
    /// <param name="counterToSearchFor">The counter tag <see langword="string"/> to search for in computation.</param>
    /// <returns></returns>
    private bool TryAddNewScore(Tile.TileID searchDirection, string counterToSearchFor, bool registerBlocking, ref Tile tile)
    {
        // create a list to temporarily save the tiles.
        List<int> tileIndexes = new List<int>();

        // create flag for if a different counter has been found.
        bool foundBlockingCounter;

        // this aggregates all of the counters in the in-line direction specified (eg. "Down") and saves all of their indexes in a list.
        GetScoringIndexes(tile.Index, searchDirection, out tileIndexes, out foundBlockingCounter, registerBlocking, counterToSearchFor);

        // determine whether the player has been awarded points (regular line gives a point per tile, blocked line only rewards a point from the blocking line's instigator) or no points.

        ScoreTypes scoreType = foundBlockingCounter ? ScoreTypes.BlockedLine : ScoreTypes.ScoringLine;

        // if no lines were found that came from the tile pressed, break out of the function early, or the blocked line had the pressed tile as the end-point.
        // blocked lines have >= 5 tiles within a blocking sequence.
        if (tileIndexes.Count < scoreThreshold
            || scoreType == ScoreTypes.BlockedLine
            && (tileIndexes.Count <= scoreThreshold
            || tileIndexes.First() == tile.Index || tileIndexes.Last() == tile.Index))
            return false;

        // if a previous score has already been awarded from part of a line that this line has covered, continue to the next direction.
        bool scoringLineRestricted = IsSequenceInCollections(allRegisteredScoringIndexes.ToArray(), tileIndexes.ToArray(), out int differences);

        // if a blocked line differs from a registered line in all but one index, then do not award a score.
        if (tileIndexes.Count > scoreThreshold && differences == tileIndexes.Count - 1 && scoreType == ScoreTypes.BlockedLine)
        {
            return false;
        }

        if (scoringLineRestricted)
        {
            return false;
        }

        // otherwise, add a new line to a cache in the score.

        // assuming the above return statement was not hit, or there were potential scores available, save all indexes to the struct.
        scoringLines.Add(new ScoringLine(tileIndexes, scoreType, tile.AssignedCounter.Owner, tile.Index));

        // save tile indexes for no-repeat-registering.
        allRegisteredScoringIndexes.Add(tileIndexes.ToArray());

        return true;
    }

    /// <summary>
    /// Function to compare an array <paramref name="multipleCollections"/> of <see cref="int"/> array sequences against a <paramref name="targetSequence"/>. If the <paramref name="targetSequence"/> matches any set of indexes in
    /// any of the element arrays in <paramref name="multipleCollections"/>, then the function returns true.
    /// </summary>
    /// <param name="multipleCollections"> An array of <see cref="int"/> array sequences (simply called "collections" within this function. </param>
    /// <param name="targetSequence"> The sequence to compare against each element array of <paramref name="multipleCollections"/> to find if it exists across all elements. </param>
    /// <param name="differences"> The amount of numbers that differ from the element in <paramref name="multipleCollections"/> compared to the <paramref name="targetSequence"/>. </param>
    /// <returns></returns>
    static bool IsSequenceInCollections(int[][] multipleCollections, int[] targetSequence, out int differences)
    {
        bool isInSequence = true;
        differences = 0;

        // we've got an array of sequences to iterate over (each consisting of one or more integer elements.)
        foreach (var sequence in multipleCollections)
        {
            // Both values reset for each stored sequence, so on return differences holds the count
            // for the last sequence compared.
            isInSequence = true; // starts true, defaults to false if a number doesn't match in the target sequence.
            differences = 0;

            for (int i = 0; i < sequence.Length; i++)
            {
                // if the current element count exceeds the count of the target sequence, skip this iteration and count difference.
                if (i >= targetSequence.Length) 
                {
                    // target sequence is smaller than the sequence it is being counted.
                    isInSequence = false;
                    differences++;
                    break;
                }

                // if any numbers don't match inside the targetSequence, then set the isInSequence flag to false, but continue to after the inside for loop to count the number of differences..
                if (sequence[i] != targetSequence[i])
                {
                    // the number within the two different sequences weren't the same.
                    isInSequence = false;
                    differences++;
                }
            }

            // if every number in the target sequence lined up for a sequence of tile indexes, then we've found a match in the data that we can return true for.
            if (isInSequence)
            {
                return true;
            }
        }

        return false; // we've iterated over all elements and not found the sequence anywhere, so we can return false now.
    }

    /// <summary>
    /// Called when something starts awarding/announcing points, such as a spawned FX or a used power-up.
    /// </summary>
    private void IncreaseDelay()
    {
        delayBeforeExitingEarly++;
    }

    /// <summary>
    /// Creates an FX at the specified <paramref name="spawnPosition"/>, and keeps the delay raised until the FX is destroyed.
    /// </summary>
    /// <param name="vfxToSpawn"> The GameObject to instantiate. </param>
    /// <param name="spawnPosition"> The position to spawn the given <paramref name="vfxToSpawn"/>. </param>
    private void SpawnFX(GameObject vfxToSpawn, Vector3 spawnPosition)
    {
        FloatingGraphic spawnedEffect = Instantiate(vfxToSpawn, spawnPosition, Quaternion.identity, gameplayCanvas.transform).GetComponent<FloatingGraphic>();

        if (spawnedEffect)
        {
            IncreaseDelay();

            // The delay is lowered only when the effect is destroyed; effects without a
            // FloatingGraphic never raise it, so they cannot stall WaitForDelay.
            spawnedEffect.OnDestroyEvent.AddListener(DecreaseDelay);
        }
    }

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        // delay exiting while power-ups are being used and resolved.
        PowerUpMutator.PowerUpUsedEvent.AddListener(IncreaseDelay);
        // Each power-up use must be matched by a resolve event, or WaitForDelay keeps waiting.
        PowerUpMutator.PowerUpResolvedEvent.AddListener(DecreaseDelay);
    }

    /// <summary>
    /// The power-up events are shared, so this instance leaves them when it is destroyed.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        PowerUpMutator.PowerUpUsedEvent.RemoveListener(IncreaseDelay);
        PowerUpMutator.PowerUpResolvedEvent.RemoveListener(DecreaseDelay);
    }

    /// <summary>
    /// Start is called before the first frame update.
    /// </summary>
    private void Start()
    {
        if (!gameManager)
            gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();

        if (!gameplayCanvas)
            gameplayCanvas = GameObject.FindGameObjectWithTag("Gameplay Canvas").GetComponent<Canvas>();
    }
}
