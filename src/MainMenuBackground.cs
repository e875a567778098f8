using UnityEngine;
using UnityEngine.UI;



/// <summary>
/// A script that spawns background counters that move across the screen on the main menu screen.
/// </summary>
public class MainMenuBackground : MonoBehaviour
{
    [SerializeField] private GameObject backgroundCounter = null;
    /// <summary>
    /// Fixed pool of 120 slots shared by both spawn loops. Once the last slot is filled, no new
    /// counters are instantiated and existing ones are recycled instead.
    /// </summary>
    private BackgroundCounter[] backgroundCounters = new BackgroundCounter[120];
    private int backgroundCounterIndex = 0;

    [SerializeField] private Sprite[] playerCounterSprites = null;
    private const float maximumPlayerCounterSpawnTime = 0.3f;
    private float playerCounterSpawnTimer = 0.0f;

    [SerializeField] private Sprite[] powerUpCounterSprites = null;
    private const float maximumPowerUpCounterSpawnTime = 1.0f;
    private float powerUpCounterSpawnTimer = 0.0f;
    

    private void Update()
    {
        // Both loops run every frame on independent timers. Player counters come roughly every 0.3
        // seconds and power-up counters every 1 second, so each loop fills its own share of the
        // shared pool.
        SpawnCounterLoop(playerCounterSprites, ref playerCounterSpawnTimer, maximumPlayerCounterSpawnTime);
        SpawnCounterLoop(powerUpCounterSprites, ref powerUpCounterSpawnTimer, maximumPowerUpCounterSpawnTime);
    }

    /// <summary>
    /// This function spawns a random type of a given set of counters on a random spot at the top of the screen on a given interval.
    /// </summary>
    /// <param name="countersToSpawn"> The types of background counters to spawn. </param>
    /// <param name="maximumSpawnTime"> The max possible interval to spawn counters with. </param>
    private void SpawnCounterLoop(Sprite[] countersToSpawn, ref float spawnTimer, float maximumSpawnTime)
    {
        // The timer counts down by frame time and spawns only once it reaches zero or below.
        // Leftover negative time is discarded, so the effective interval is slightly longer than
        // the maximum.
        if (spawnTimer > 0.0f)
        {
            spawnTimer -= Time.deltaTime;

            return;
        }

        spawnTimer = maximumSpawnTime;

        // Uses the prefab's sprite width as the margin. For example, a 64 pixel sprite on a 1920
        // pixel screen gives an x range of 64 to 1856.
        float counterWidth = backgroundCounter.GetComponent<Image>().sprite.textureRect.width;
        // Random.Range with int arguments excludes the upper bound, so this is always a valid
        // index. An empty sprite array would make the later indexing throw.
        int randomCounterSpawned = Random.Range(0, countersToSpawn.Length);
        float randomSpawnPosX = Random.Range(counterWidth, Screen.width - counterWidth); // Randomly selects a position across the x axis of the screen that the counter can fit on
        float randomSpawnPosY = Screen.height + counterWidth; // Spawns the counter above the screen so it can fit within view when it's spawned
        Vector2 spawnPosition = new Vector2(randomSpawnPosX, randomSpawnPosY);

        // If the last background counter was used spawning another one would cause a buffer overflow. To avoid this,
        // background counters that are already on-screen will be repositioned to spawn instead.
        if (backgroundCounters[backgroundCounters.Length - 1]) // If the last element is populated, the array is full and reach the end. Hence, we move existing counters
        {
            MoveCounter(spawnPosition);

            // If MoveCounter skipped a counter because it was still on screen, that counter still
            // gets the new sprite, and the index still advances past it.
            backgroundCounters[backgroundCounterIndex].GetComponent<Image>().sprite = countersToSpawn[randomCounterSpawned]; // Only the newly spawned counter's sprite is changed

            ++backgroundCounterIndex;

            return;
        }

        SpawnCounter(spawnPosition);

        backgroundCounters[backgroundCounterIndex].GetComponent<Image>().sprite = countersToSpawn[randomCounterSpawned];

        ++backgroundCounterIndex;
    } // SpawnCounterLoop()

    /// <summary>
    /// This function instantiates a background counter on a given spot and adds it to the list of counters that are currently onscreen.
    /// </summary>
    /// <param name="spawnPosition"> The position to spawn the counter at. </param>
    private void SpawnCounter(Vector2 spawnPosition)
    {
        // Instantiates a new counter at the provided spawn position and parents it to the background in the hierarchy
        GameObject newCounter = Instantiate(backgroundCounter, spawnPosition, Quaternion.identity, transform);

        BackgroundCounter counterScript = newCounter.GetComponent<BackgroundCounter>();

        // Adds the counter to a fixed-length array to make counter manipulation less computationally expensive.
        backgroundCounters[backgroundCounterIndex] = counterScript;
    } // SpawnCounter()

    /// <summary>
    /// This function repositions an existing counter that is offscreen to the spawn position provided. If the counter is still onscreen, it is left where it is.
    /// </summary>
    /// <param name="spawnPosition"> The position to reposition the counter that is currently offscreen to. </param>
    private void MoveCounter(Vector2 spawnPosition)
    {
        // Wraps the recycle cursor back to the start. The cursor only ever gets one past the end,
        // because it is incremented once per spawn.
        if (backgroundCounterIndex >= backgroundCounters.Length)
        {
            backgroundCounterIndex = 0;
        }

        // A counter that is still visible is skipped for this tick rather than searching for a
        // free one, so a spawn can be silently dropped.
        if (backgroundCounters[backgroundCounterIndex].IsOnScreen == true) return;
        
        backgroundCounters[backgroundCounterIndex].MoveOnScreen(spawnPosition);
    } // MoveCounter()
} // MainMenuBackground
