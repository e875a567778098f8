/*
 * Runs at startup. It registers network serialisers for MutatorSettings and Setting values and
 * loads the saved game settings, then waits for the shared singletons to exist before moving on.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SingletonManager : MonoBehaviour
{
    void Awake()
    {
        // Register serialise methods
        UserNetworkVariableSerialization<MutatorSettings>.WriteValue = ExtensionMethods.WriteValueSafe;
        UserNetworkVariableSerialization<MutatorSettings>.ReadValue = ExtensionMethods.ReadValueSafe;

        UserNetworkVariableSerialization<Setting>.WriteValue = ExtensionMethods.WriteValueSafe;
        UserNetworkVariableSerialization<Setting>.ReadValue = ExtensionMethods.ReadValueSafe;

        GameSettingsMenu.LoadGameSettings();
    }

    // Update is called once per frame
    void Update()
    {
        // Checked every frame until all six singletons exist, then loads the next scene in build
        // order.
        if (MatchmakingSystem.Singleton && GameLobby.Singleton && ErrorMessage.Singleton && NetworkManager.Singleton && LoadingScreen.Singleton && MatchSettings.Singleton)
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
        }
    }
}
