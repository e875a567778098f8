// Scene 0: the persistent singletons (matchmaking, lobby, error message, network manager, loading screen, match
// settings) and the SingletonManager that moves on to "Main Menu" once they exist. The network scripts' objects carry a
// NetworkObject, so the host owns them (MatchmakingSystem takes the owner's client id as the player's network id).
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;

public static class BootstrapScene
{
    public static void Build()
    {
        new GameObject("Singleton Manager").AddComponent<SingletonManager>();

        new GameObject("Matchmaking System", typeof(NetworkObject)).AddComponent<MatchmakingSystem>()
            .Set("mainMenuScene", "Main Menu").Set("gameplayScene", "Kinectris").Set("maximumLobbyPlayers", 2);
        new GameObject("Game Lobby", typeof(NetworkObject)).AddComponent<GameLobby>();

        var canvas = Ui.Node<Canvas>("Error Canvas");
        var errorMessage = canvas.gameObject.AddComponent<ErrorMessage>();
        GameObject overlay = Ui.Node("Error Overlay", canvas.transform);
        errorMessage.Set("errorMessageOverlay", overlay).Set("errorMessageText", Ui.Text("Error Message", overlay.transform));
        Ui.Button("Close Error", overlay.transform, errorMessage.CloseMessage);

        var network = new GameObject("Network Manager");
        network.AddComponent<UnityTransport>();
        network.AddComponent<NetworkManager>();
        network.AddComponent<NetworkManagerSingletonController>();

        var loading = Ui.Node<Canvas>("Loading Screen Canvas");
        GameObject bars = Ui.Node("Loading Screen", loading.transform);
        Sprite[] images = { Ui.Sprite("Loading Cross"), Ui.Sprite("Loading Circle") };
        for (int i = 0; i < 8; i++)
        {
            GameObject block = Ui.Node("Loading Block " + i, bars.transform);
            var bar = Ui.Node("Bar", block.transform).GetComponent<RectTransform>();
            bar.position = new Vector3(120 + 240 * i, 1080, 0);
            block.AddComponent<LoadingBlock>().Set("moveSpeed", 4000).Set("extension", bar)
                .Set("loadingImages", images).Set("loadingImage", Ui.Image("Loading Image", bar.transform));
        }
        loading.gameObject.AddComponent<LoadingScreen>().Set("loadingScreen", bars);

        new GameObject("Match Settings", typeof(NetworkObject)).AddComponent<MatchSettings>();
    }
}
