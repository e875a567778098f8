/*
 * Restarts the game without quitting. It moves the shared singletons into the active scene so that
 * loading scene 0 unloads them with it. The static Restarting flag is set for the whole restart
 * and cleared once the main menu has loaded.
 */
using System.Threading.Tasks;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class SoftRestart : MonoBehaviour
{
    public static bool Restarting { get; private set; }

    public async static void RestartApplication()
    {
        Restarting = true;

        SceneManager.MoveGameObjectToScene(LoadingScreen.Singleton.gameObject, SceneManager.GetActiveScene());
        SceneManager.MoveGameObjectToScene(MatchmakingSystem.Singleton.gameObject, SceneManager.GetActiveScene());
        SceneManager.MoveGameObjectToScene(GameLobby.Singleton.gameObject, SceneManager.GetActiveScene());
        SceneManager.MoveGameObjectToScene(NetworkManager.Singleton.gameObject, SceneManager.GetActiveScene());
        SceneManager.MoveGameObjectToScene(ErrorMessage.Singleton.gameObject, SceneManager.GetActiveScene());
        SceneManager.MoveGameObjectToScene(MatchSettings.Singleton.gameObject, SceneManager.GetActiveScene());

        // The load waits half a second, and the method returns to its caller at this await, so
        // Restarting is already true during the wait.
        await Task.Delay(500);

        // Subscribing before LoadScene catches this load. Loads of any scene not named "Main Menu"
        // leave the handler attached.
        SceneManager.sceneLoaded += SceneLoadEventCompleted;
        SceneManager.LoadScene(0);
    }

    private static void SceneLoadEventCompleted(string loadedSceneName)
    {
        if (loadedSceneName != "Main Menu") { return; }

        Restarting = false;
        SceneManager.sceneLoaded -= SceneLoadEventCompleted;
    }

    /// <summary>
    /// Adapts sceneLoaded's two-argument signature to the name-based handler. The -= above removes
    /// this overload, because it is the one that matches the event.
    /// </summary>
    private static void SceneLoadEventCompleted(Scene scene, LoadSceneMode loadSceneMode)
    {
        SceneLoadEventCompleted(scene.name);
    }
}
