/*
 * Tests online play in two ways. OnlineTests run the start program through Play.Run with no second
 * player, covering sign-in, the hosting checks, search, ready and leaving. TwoPlayerOnlineTests
 * share one engine started in this process by EngineFixture and drive it with the same commands
 * through Do. Meanwhile OtherPlayer acts as a second signed-in player, with its own authentication
 * profile and NetworkManager. Messages from the other game are imitated by calling the target RPC
 * method directly through reflection, so each test orders its RPCs and waits by hand.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Online play as far as one player shows it: the start program alone, no other player.</summary>
public class OnlineTests
{
    /// <summary>
    /// Creates a lobby under the given name and password and waits for it to open before running
    /// the further commands.
    /// </summary>
    private static string[] Hosted(string name, string password, params string[] then) =>
        new[] { "click Play", "click Play Online", "set Lobby Name " + name, "click Create Lobby", "set Host Password " + password, "click Host Lobby", "wait 2.5" }
            .Concat(then).ToArray();

    [Fact]
    public void PlayOnlineSignsInAndOpensTheLobbyMenu()
    {
        string screen = Play.LastScreen(Play.Run(null, "click Play", "click Play Online"));
        // After sign-in, the lobby menu's Create Lobby and Search buttons join the main menu's,
        // and the lobby name starts empty.
        Assert.Contains("[buttons] Play, Quit, Options, Local Match, Play Online, Back, Create Lobby, Search", screen);
        Assert.Contains("[Lobby Name] \"\"", screen);
    }

    [Fact]
    public void AFailedSignInShowsTheErrorMessage()
    {
        // The extra pair sets KINECTRIS_OFFLINE for this run, and the sign-in then fails; the
        // lobby menu never opens, so Create Lobby is not shown.
        string screen = Play.LastScreen(Play.Run(null, ("KINECTRIS_OFFLINE", "1"), "click Play", "click Play Online"));
        Assert.Contains("Error Message: Oh no! Sorry, v0.362 no longer supports online multiplayer.", screen);
        Assert.DoesNotContain("Create Lobby", screen);
    }

    [Fact]
    public void HostingChecksTheNameAndPasswordThenSeatsTheHostFirst()
    {
        // Each refusal is closed before the next try: an empty name and a 21-letter name are
        // refused and a 20-letter one passes, then a 7-character password is refused and an
        // 8-character one hosts the lobby.
        string output = Play.Run(null, "click Play", "click Play Online", "click Create Lobby", "click Close Error",
            "set Lobby Name ABCDEFGHIJKLMNOPQRSTU", "click Create Lobby", "click Close Error",
            "set Lobby Name ABCDEFGHIJKLMNOPQRST", "click Create Lobby", "set Host Password 1234567", "click Host Lobby", "click Close Error",
            "set Host Password 12345678", "click Host Lobby", "wait 2.5");
        Assert.Contains("Error Message: Cannot create a lobby without a name.", output);
        Assert.Contains("Error Message: The lobby name is too long. The maximum length is: 20 characters.", output);
        Assert.Contains("Error Message: The password is too short. The minimum length is: 8 characters.", output);
        string screen = Play.LastScreen(output);
        Assert.Contains("Connected Lobby Name: ABCDEFGHIJKLMNOPQRST", screen);
        Assert.Contains("Connected Lobby Password: 12345678", screen);
        // With no player name set, the host's entry shows a 32-digit lowercase hex id; the host
        // sits first and there is no second player.
        Assert.Matches(@"Player 1 Name: [0-9a-f]{32}\n", screen);
        Assert.DoesNotContain("Player 2 Name", screen);
        Assert.Contains("Ready, Leave", screen);
    }

    [Fact]
    public void SearchingAloneFindsNoLobbies()
    {
        // Searching needs a name first; with the name set and no other player, nothing is found.
        string output = Play.Run(null, "click Play", "click Play Online", "click Search", "click Close Error", "set Lobby Name Anything", "click Search", "wait 0.5");
        Assert.Contains("Error Message: Cannot search for a lobby without a name.", output);
        Assert.Contains("Search Results Message: No lobbies were found", Play.LastScreen(output));
    }

    [Fact]
    public void ReadyLocksTheSettingsAndWaitsForTheOtherPlayer()
    {
        // After Ready the preset can't be set; the second Ready clears the ready state and unlocks
        // the settings.
        string output = Play.Run(null, Hosted("Waiting", "\"\"", "click Ready", "set Match Preset Short", "wait 2", "click Ready"));
        Assert.Contains("Match Preset can't be changed now.", output);
        // Only the output from 'wait 2' on is searched, while the player is still ready.
        string ready = output.Substring(output.IndexOf("> wait 2", StringComparison.Ordinal));
        Assert.Contains("Settings Locked: The settings can't be changed while you're ready.", ready);
        Assert.Contains("[Player 1 Ready] on", ready);
        Assert.Contains("== Main Menu ==", ready);
        string screen = Play.LastScreen(output);
        Assert.Contains("[Player 1 Ready] off", screen);
        Assert.DoesNotContain("Settings Locked", screen);
    }

    [Fact]
    public void LeavingAsksFirstThenTheLobbyIsGone()
    {
        // Leaving is confirmed, then a search for the same name finds nothing, so the lobby is
        // gone from the service.
        string output = Play.Run(null, Hosted("Leaving", "\"\"", "click Leave", "click Confirm", "wait 0.5", "set Lobby Name Leaving", "click Search", "wait 0.5"));
        Assert.Contains("Confirm Question: Are you sure?", output);
        string screen = Play.LastScreen(output);
        Assert.DoesNotContain("Connected Lobby Name", screen);
        Assert.Contains("Search Results Message: No lobbies were found", screen);
    }
}

/// <summary>The engine, started once in this process for the two-player tests.</summary>
public class EngineFixture
{
    /// <summary>
    /// xUnit makes one fixture for the test class. PlayerPrefs go to a fresh temporary file so no
    /// saved settings carry over, and the seed is fixed at 7 so power-up spawns repeat; both are
    /// set before the game starts.
    /// </summary>
    public EngineFixture()
    {
        Environment.SetEnvironmentVariable("KINECTRIS_PLAYERPREFS", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs"));
        Environment.SetEnvironmentVariable("KINECTRIS_SEED", "7");
        Program.StartGame();
    }
}

/// <summary>
/// The other player of an online match: a second signed-in player on the stand-in services with its own
/// NetworkManager, doing what its copy of the game would. Its RPCs reach this game as Netcode delivers them: the named
/// method runs on the receiving object.
/// </summary>
public sealed class OtherPlayer : IDisposable
{
    /// <summary>
    /// This is written as the lobby's Game Version. The game lists lobbies that carry this value
    /// and writes the same value into the lobbies it hosts.
    /// </summary>
    public const string Version = "3620";
    private readonly string profile;
    public string Id { get; }
    public NetworkManager Network { get; private set; }
    public Lobby Lobby { get; private set; }

    public OtherPlayer(string profile = "other")
    {
        this.profile = profile;
        // Signs in on this player's own profile if needed and keeps its player id, which differs
        // from the id of the game on the default profile.
        Id = As(async () =>
        {
            if (!AuthenticationService.Instance.IsSignedIn) await AuthenticationService.Instance.SignInAnonymouslyAsync();
            return AuthenticationService.Instance.PlayerId;
        });
    }

    /// <summary>
    /// Every service call of this player goes through As. The profile switches to this player's,
    /// the task is waited on synchronously, and the finally block switches back to default even
    /// when the call throws, so the game's own calls keep the game's identity.
    /// </summary>
    public T As<T>(Func<Task<T>> request)
    {
        AuthenticationService.Instance.SwitchProfile(profile);
        try { return request().GetAwaiter().GetResult(); }
        finally { AuthenticationService.Instance.SwitchProfile("default"); }
    }

    /// <summary>
    /// Wraps a call that has no result in the generic form; the true it returns is discarded.
    /// </summary>
    public void As(Func<Task> request) => As(async () => { await request(); return true; });

    /// <summary>Hosts a lobby as the game's HostGame does: relay allocation, its join code and the version data.</summary>
    public Lobby Host(string name, string password = null, string version = Version, bool start = true)
    {
        // The allocation is for 2 connections. Its join code is readable by lobby members only,
        // while the two version keys are public and so readable from a search.
        var allocation = As(() => RelayService.Instance.CreateAllocationAsync(2));
        string code = As(() => RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId));
        Lobby = As(() => LobbyService.Instance.CreateLobbyAsync(name, 2, new CreateLobbyOptions
        {
            IsPrivate = false, Password = password, Data = new()
            {
                ["Unity Relay Join Code"] = new DataObject(DataObject.VisibilityOptions.Member, code),
                ["Game Version"] = new DataObject(DataObject.VisibilityOptions.Public, version),
                ["Previous Compatible Versions"] = new DataObject(DataObject.VisibilityOptions.Public, ""),
            },
        }));
        // With start false, only the lobby exists on the service and no relay host stands behind
        // it; the search and refused-join tests use such lobbies.
        if (start) Start(t => t.SetHostRelayData(allocation.RelayServer.IpV4, (ushort)allocation.RelayServer.Port, allocation.AllocationIdBytes, allocation.Key, allocation.ConnectionData)).StartHost();
        // The host's network id is 0, the id Netcode gives a host.
        SetPlayerData("0");
        return Lobby;
    }

    /// <summary>Joins the named lobby and its relay, then starts as a client, as the game's JoinGame does.</summary>
    public void Join(string name, string password)
    {
        // Takes the first lobby whose name equals the one given; with no match, Results[0] throws.
        string id = As(() => LobbyService.Instance.QueryLobbiesAsync(new QueryLobbiesOptions
            { Filters = new() { new QueryFilter(QueryFilter.FieldOptions.Name, name, QueryFilter.OpOptions.EQ) } })).Results[0].Id;
        Lobby = As(() => LobbyService.Instance.JoinLobbyByIdAsync(id, new JoinLobbyByIdOptions { Password = password }));
        // The relay join code comes from the lobby's member-only data, which is readable once
        // joined.
        var allocation = As(() => RelayService.Instance.JoinAllocationAsync(Lobby.Data["Unity Relay Join Code"].Value));
        Start(t => t.SetClientRelayData(allocation.RelayServer.IpV4, (ushort)allocation.RelayServer.Port, allocation.AllocationIdBytes, allocation.Key, allocation.ConnectionData, allocation.HostConnectionData)).StartClient();
    }

    /// <summary>
    /// Sets the name the game shows for this player and its network id; Lobby is replaced by the
    /// updated copy the service returns.
    /// </summary>
    public void SetPlayerData(string networkId) => Lobby = As(() => LobbyService.Instance.UpdatePlayerAsync(Lobby.Id, Id, new UpdatePlayerOptions
    {
        Data = new()
        {
            ["Player Name"] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, "Bob"),
            ["Player Network ID"] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, networkId),
        },
    }));

    /// <summary>
    /// The game leaves a lobby with this public flag out of its search results, as
    /// SearchListsTheLobbiesOfThisVersionOnly expects.
    /// </summary>
    public void MarkForDeletion() => As(() => LobbyService.Instance.UpdateLobbyAsync(Lobby.Id, new UpdateLobbyOptions
        { Data = new() { ["Marked for Deletion"] = new DataObject(DataObject.VisibilityOptions.Public, "True") } }));

    /// <summary>An RPC from the other player's copy of <paramref name="target"/> arriving at this game.</summary>
    public static void Rpc(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);

    private NetworkManager Start(Action<UnityTransport> relay)
    {
        // The transport is given the relay data before the NetworkManager is added, and the
        // manager is kept for Dispose.
        var go = new GameObject("Other Player Network");
        relay(go.AddComponent<UnityTransport>());
        return Network = go.AddComponent<NetworkManager>();
    }

    public void Dispose()
    {
        // A player that hosted without starting has no network, so there is nothing to tear down.
        if (!Network) return;
        Network.Shutdown();
        UnityEngine.Object.Destroy(Network.gameObject);
        // One frame runs so that the destroyed object is gone before the next test.
        EngineLoop.RunFrame();
    }
}

/// <summary>Online play with the other player on the stand-in services, played in this process.</summary>
public class TwoPlayerOnlineTests : IClassFixture<EngineFixture>
{
    /// <summary>Carries out the commands as the start program does and returns the screen.</summary>
    private static string Do(params string[] commands)
    {
        // A frame runs first so that work queued since the last call is done before the commands.
        EngineLoop.RunFrame();
        foreach (string command in commands) Commands.Execute(command);
        return ScreenPrinter.Print();
    }

    /// <summary>Each test begins with a restarted game (SoftRestart), in the lobby menu.</summary>
    public TwoPlayerOnlineTests()
    {
        // xUnit builds the class anew for each test, so every test restarts the game: the restart
        // is polled in 0.2-second waits until it is done, then the lobby menu is opened.
        Do();
        SoftRestart.RestartApplication();
        while (SoftRestart.Restarting) Do("wait 0.2");
        Do("wait 0.5", "click Play", "click Play Online");
    }

    /// <summary>
    /// Reads the sprite name on a named Image; the tests use it for the lock icons of search
    /// results.
    /// </summary>
    private static string Sprite(string image) => GameObject.Find(image).GetComponent<Image>().sprite.name;

    /// <summary>The game searches for, selects and joins the other player's lobby.</summary>
    private static string JoinAsClient(OtherPlayer other, string name)
    {
        // The other player hosts with password1 and a running network; the game finds the lobby,
        // selects the first result and joins with the same password.
        other.Host(name, "password1");
        return Do("set Lobby Name " + name, "click Search", "wait 0.5", "click Lobby Result 1", "set Join Password password1", "click Join", "wait 2.5");
    }

    [Fact]
    public void HostingRefusesANameAnotherLobbyUses()
    {
        using var other = new OtherPlayer();
        other.Host("Taken", start: false);
        // The typed name differs from the existing one only in case, yet it is refused, and the
        // game holds no lobby afterwards.
        Assert.Contains("Error Message: The name is being used by another lobby. Please enter a different lobby name.",
            Do("set Lobby Name taken", "click Create Lobby", "click Host Lobby", "wait 1"));
        Assert.Null(GameLobby.Singleton.ConnectedLobby);
    }

    [Fact]
    public void SearchListsTheLobbiesOfThisVersionOnly()
    {
        using var other = new OtherPlayer();
        other.Host("Kiwi Open", start: false);
        Lobby locked = other.Host("Kiwi Locked", "password1", start: false);
        other.Host("Plum Old", version: "3610", start: false);
        other.Host("Plum Gone", start: false);
        other.MarkForDeletion();
        other.Host("Plum New", version: "3630", start: false);

        // Only the two kiwi lobbies of this version are shown, in the order they were created, and
        // the locked one has its lock sprite.
        string screen = Do("set Lobby Name kiwi", "click Search", "wait 0.5");
        Assert.Contains("Lobby Result 1 Name: Kiwi Open\n  Lobby Result 1 Players: 1/2\n  Lobby Result 1 Id: ", screen);
        Assert.Contains($"Lobby Result 2 Name: Kiwi Locked\n  Lobby Result 2 Players: 1/2\n  Lobby Result 2 Id: {locked.Id}\n", screen);
        Assert.Equal(("Unlocked", "Locked"), (Sprite("Lobby Result 1 Lock"), Sprite("Lobby Result 2 Lock")));
        Assert.DoesNotContain("Lobby Result 3", screen);

        // None of the plum lobbies is listed: one has an older version, one is marked for deletion
        // and one has a newer version. The test expects the outdated message from this search.
        screen = Do("set Lobby Name plum", "wait 3", "click Search", "wait 0.5");
        Assert.Contains("Search Results Message: No lobbies were found", screen);
        Assert.Contains("Error Message: Game version: v0.362 is outdated.", screen);
        Assert.DoesNotContain("Lobby Result 1", screen);
    }

    [Fact]
    public void JoinIsRefusedForAWrongPasswordAFullLobbyOrOneThatHasGone()
    {
        using var other = new OtherPlayer();
        using var third = new OtherPlayer("third");
        other.Host("Berry Pass", "password1", start: false);
        other.Host("Berry Gone", start: false);
        // Each Host call replaces other.Lobby, so the Berry Gone lobby is kept here before the
        // next one is created.
        Lobby gone = other.Lobby;
        other.Host("Berry Full", start: false);
        // The third player joins Berry Full through the service alone, filling it to 2/2.
        third.As(() => LobbyService.Instance.JoinLobbyByIdAsync(other.Lobby.Id));

        string screen = Do("set Lobby Name Berry", "click Search", "wait 0.5");
        Assert.Contains("Lobby Result 1 Name: Berry Pass", screen);
        Assert.Contains("Lobby Result 3 Name: Berry Full\n  Lobby Result 3 Players: 2/2", screen);
        Assert.Contains("Error Message: Failed to join lobby: Berry Pass because the password \"password2\" is incorrect.",
            Do("click Lobby Result 1", "set Join Password password2", "click Join", "wait 2"));
        Assert.Contains("Error Message: The selected lobby can't be joined because it has reached its maximum player capacity.",
            Do("click Close Error", "wait 3", "click Lobby Result 3", "set Join Password \"\"", "click Join", "wait 2"));
        // Berry Gone is deleted after the search listed it, so result 2 still shows but joining it
        // fails.
        other.As(() => LobbyService.Instance.DeleteLobbyAsync(gone.Id));
        Assert.Contains("Error Message: The selected lobby can no longer be found. Please select a different lobby to join.",
            Do("click Close Error", "wait 3", "click Lobby Result 2", "click Join", "wait 2"));
        Assert.Null(GameLobby.Singleton.ConnectedLobby);
        Assert.False(MatchmakingSystem.IsOnline);
    }

    [Fact]
    public void AJoiningPlayerSitsSecondGetsTheReadyStatesAndPlaysCircle()
    {
        using var other = new OtherPlayer();
        string screen = JoinAsClient(other, "Cherry");
        // The other player, as host, is Player 1, and the game sits second.
        Assert.Contains("Connected Lobby Name: Cherry\n  Connected Lobby Password: password1\n  Player 1 Name: Bob\n  Player 2 Name: ", screen);
        Assert.True(MatchmakingSystem.IsJoiningClient);
        Assert.Equal(1, MatchmakingSystem.Singleton.PlayerIndex);
        // The game's client id is 1, since Netcode gives the host 0.
        Assert.Equal(1ul, NetworkManager.Singleton.LocalClientId);
        Assert.Equal(2, other.Network.ConnectedClientsList.Count);

        // The host's game shares the client's network id and its settings, then its ready state comes.
        OtherPlayer.Rpc(MatchmakingSystem.Singleton, "ShareNetworkIdNonHostClientRpc", 1ul);
        // The host's copy sends its saved settings: its menu's, as this one's, with the Long preset and 4 points to win.
        var settings = GameObject.FindGameObjectWithTag("Match Settings Menu").GetComponentsInChildren<Setting>(true).Select(s => s.Data).ToArray();
        // The mutator settings are gathered into an array of five indexed by mutator type, as the
        // RPC takes them.
        var mutators = new MutatorSettings.SettingsData[5];
        foreach (var m in UnityEngine.Object.FindObjectsByType<MutatorSettings>(FindObjectsSortMode.None)) mutators[(int)m.Settings.mutatorType] = m.Settings;
        // A rawValue of 2 on the first setting gives the Long preset, and a value of 4 on the
        // third gives the score to win, as the asserts below show.
        settings[0].rawValue = 2;
        settings[2].value = 4;
        // A floating-blocks share above this game's slider (0–40) is clamped when the mutator loads it.
        mutators[0].mutatorSettings = new[] { new Setting.SettingData(Setting.SettingNames.FloatingBlocks, Setting.SettingTypes.Toggle, 1, 1),
            new Setting.SettingData(Setting.SettingNames.FloatingBlocks, Setting.SettingTypes.Slider, 90, 90) };
        // The settings menus of the main menus before this one are gone and take no part.
        var logged = new System.Collections.Generic.List<string>();
        // Everything logged while the two settings RPCs run is caught, and the test expects
        // nothing to be logged.
        Action<string> log = logged.Add;
        EngineLoop.Logged += log;
        OtherPlayer.Rpc(MatchSettings.Singleton, "UpdateGameSettingsJoiningClientRpc", (object)settings);
        OtherPlayer.Rpc(MatchSettings.Singleton, "UpdateMutatorSettingsJoiningClientRpc", (object)mutators);
        EngineLoop.Logged -= log;
        Assert.Empty(logged);
        Assert.Contains("[Match Preset] Long", Do());
        // The host's ready state arrives: index 0, ready.
        OtherPlayer.Rpc(GameLobby.Singleton, "ReadyUpClientRpc", 0, true);
        screen = Do("click Ready", "wait 1.5");
        Assert.Contains("[Player 1 Ready] on\n  [Player 2 Ready] on", screen);
        // The game has written its network id, 1, into its lobby player data, which is read here
        // as the other player.
        Assert.Equal("1", other.As(() => LobbyService.Instance.GetLobbyAsync(other.Lobby.Id)).Players[1].Data["Player Network ID"].Value);

        // The host loads the match for both; this player is Circle and follows the host's turns and results.
        other.Network.SceneManager.LoadScene("Kinectris", LoadSceneMode.Single);
        // Waits for the scene loaded by the other player's NetworkManager to open in this game.
        Do("wait 3");
        GameManager game = UnityEngine.Object.FindFirstObjectByType<GameManager>();
        // The joining game plays Circle.
        Assert.Equal("Circle", game.ChosenPlayer.Name);
        string match = Do();
        Assert.Contains("Score To Win: Score to win: 4", match);
        Assert.Contains("Floating Blocks Toggle [on]", match);
        // The 90 sent for the floating-blocks share shows as 40, the top of this game's slider.
        Assert.Contains("[Floating Blocks Percentage] 40", match);
        OtherPlayer.Rpc(game, "EndTurnClientRpc");
        // The host's end of turn passes play to Circle, this game's side.
        Assert.Contains("[board] Circle to play", Do("wait 1"));
        game.Cross.ScoreStreak.Value = 1; // the host's network variable arriving
        OtherPlayer.Rpc(game, "EndMatchClientRpc");
        // The statistics arrive as one RPC with twelve numbers; the asserts check what the game
        // makes of them.
        OtherPlayer.Rpc(UnityEngine.Object.FindFirstObjectByType<GameOverMenu>(), "UpdateStatisticsJoiningClientRpc", 7, 15, 6, 6, 1, 1, 4, 0, 4, 0, 0, 1);
        screen = Do("wait 2");
        Assert.Contains("Turn Value: 7", screen);
        Assert.Contains("Longest Line Cross: 4 *", screen);
        Assert.Contains("Power-Ups Used Circle: 1\n", screen);
        Assert.Contains("Highest Score Streak Cross: 1 *", screen);
    }

    [Fact]
    public void WhenTheHostLeavesTheJoinedPlayerIsToldAndRestartsToTheMainMenu()
    {
        using var other = new OtherPlayer();
        JoinAsClient(other, "Damson");
        // The host leaves in this order: it marks the lobby, removes this player, deletes the
        // lobby, then shuts down its network.
        other.MarkForDeletion();
        other.As(() => LobbyService.Instance.RemovePlayerAsync(other.Lobby.Id, MatchmakingSystem.Singleton.PlayerId));
        other.As(() => LobbyService.Instance.DeleteLobbyAsync(other.Lobby.Id));
        other.Network.Shutdown();
        string screen = Do("wait 1.5");
        Assert.Contains("Error Message: The host has disconnected, leaving the lobby...", screen);
        Assert.DoesNotContain("Connected Lobby Name", screen);
        Assert.False(MatchmakingSystem.IsOnline);
        Assert.False(NetworkManager.Singleton.IsListening);

        SoftRestart.RestartApplication();
        // After the restart the active scene is the main menu, with only its three buttons.
        Do("wait 2");
        Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
        Assert.EndsWith("[buttons] Play, Quit, Options", Do());
    }

    [Fact]
    public void TheHostStartsWhenBothAreReadyPlaysCrossAndLeavingClosesTheLobby()
    {
        using var other = new OtherPlayer();
        // The game hosts Elder with the short preset and bridge gaps spawning every time.
        Do("set Lobby Name Elder", "click Create Lobby", "click Host Lobby", "wait 2.5",
            "set Match Preset Short", "set Bridge Gap on", "set Bridge Gap Spawn Chance 100");
        // The other player joins without a password and records network id 1.
        other.Join("Elder", null);
        other.SetPlayerData("1");
        // The game's lobby carries exactly these three data keys, in this order, with this game's
        // version and no earlier compatible ones.
        Assert.Equal(new[] { "Unity Relay Join Code", "Game Version", "Previous Compatible Versions" }, other.Lobby.Data.Keys);
        Assert.Equal((OtherPlayer.Version, ""), (other.Lobby.Data["Game Version"].Value, other.Lobby.Data["Previous Compatible Versions"].Value));
        string loaded = null;
        // Records the scene name once the other player's NetworkManager reports that the load has
        // completed.
        other.Network.SceneManager.OnLoadEventCompleted += (scene, mode, done, late) => loaded = scene;
        Assert.Contains("Player 2 Name: Bob", Do("wait 5"));
        // One client, the other player, is counted as connected.
        Assert.Equal(1, MatchmakingSystem.Singleton.ConnectedClients);

        // Both ready: the other player's ready state arrives by its RPC; the host then loads the match for both.
        OtherPlayer.Rpc(GameLobby.Singleton, "ReadyUpServerRpc", 1, true);
        // The game's Ready makes both players ready and locks the settings; the host then loads
        // the match.
        string screen = Do("click Ready");
        Assert.Contains("[Player 1 Ready] on\n  [Player 2 Ready] on", screen);
        Assert.Contains("Settings Locked", screen);
        Do("wait 4");
        // Both games end up in the Kinectris scene.
        Assert.Equal(("Kinectris", "Kinectris"), (SceneManager.GetActiveScene().name, loaded));

        // Host is Cross; Circle's turns and power-up choice arrive by their RPCs.
        GameManager game = UnityEngine.Object.FindFirstObjectByType<GameManager>();
        Assert.Equal("Cross", game.ChosenPlayer.Name);
        // The game, as host, plays Cross on 112; its click on 113 falls on Circle's turn and is
        // refused, so Circle is still to play.
        Assert.Contains("[board] Circle to play", Do("click Tile 112", "wait 1.5", "click Tile 113", "wait 1.5"));
        // With the seed 7 the first power-up, a bridge gap, rests on tile 111 over the empty 127.
        Assert.True(game.Tiles[111].AssignedCounter.CompareTag("BridgeGap"));
        foreach (int tile in new[] { 127, 113, 111, 114, 96, 115 })
        {
            // Moves alternate: 127 Circle, 113 Cross, 111 Circle, 114 Cross, 96 Circle, 115 Cross.
            // Bottom-row tiles short of 127 are the game's own clicks, and the rest go through
            // TakeTurnServerRpc as Circle's moves.
            if (tile is >= 112 and < 127) Do("click Tile " + tile);
            else game.TakeTurnServerRpc("Circle", tile);
            Do("wait 1.5");
            // After Circle's move onto 111, where the bridge gap rested, the power-up is selected
            // and then unselected by RPC.
            if (tile != 111) continue;
            game.Circle.SelectPowerUpServerRpc("Circle", PowerUpMutator.PowerUpTypes.BridgeGapMutator);
            Assert.Equal(PowerUpMutator.PowerUpTypes.BridgeGapMutator, game.Circle.SelectedPowerUp.PowerUpType);
            game.Circle.SelectPowerUpServerRpc("Circle", PowerUpMutator.PowerUpTypes.Unset);
        }
        screen = Do("wait 3");
        // Cross's line from 112 to 115 wins on the seventh move; the host's outcome reads Victory!
        // and the lobby stays connected.
        Assert.Contains("Outcome: Victory!", screen);
        Assert.Contains("Turn Value: 7", screen);
        Assert.Contains("Connected Lobby Name: Elder", screen);

        // Back in the lobby the host leaves: the lobby is marked, the other player removed, the lobby deleted.
        Do("click Close Results", "wait 2.5");
        Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
        Do("click Leave", "click Confirm", "wait 1");
        // Leaving also stops the other player's network, both sides stop listening, and a search
        // finds no Elder lobby.
        Assert.False(other.Network.IsListening);
        Assert.False(NetworkManager.Singleton.IsListening);
        Assert.False(MatchmakingSystem.IsOnline);
        Assert.Empty(other.As(() => LobbyService.Instance.QueryLobbiesAsync(new QueryLobbiesOptions
            { Filters = new() { new QueryFilter(QueryFilter.FieldOptions.Name, "Elder", QueryFilter.OpOptions.EQ) } })).Results);
    }
}
