/*
 * Drives the menu's online screens end to end against the server reached through the OnlineTest
 * base. Each test opens or joins a lobby, usually brings in a Peer as a second party, then steps
 * frames with RunUntil until the menu state, the shown texts or the messages the Peer takes match.
 * Peer.Take yields a matching message or null, so every wait polls it inside RunUntil rather than
 * reading once. Discord presence is checked in the printed Log, and joins, invites and join
 * requests are raised through ActivityManager. Tests that need a server they control start a local
 * listener or web app and point the settings at it before loading the menu.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Discord;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu's online screens (M4-M8) and the Discord presence and joins around a lobby (D1, D2).
/// </summary>
public class LobbyTests : OnlineTest
{
    /// <summary>
    /// Slot colours: the first name is red and the second blue. OpenLobby waits for red on
    /// LobbyName1, and M6 checks both names and the peer's chat line.
    /// </summary>
    private static readonly Color red = new Color(1, 0.3f, 0.3f), blue = new Color(0.3f, 0.5f, 1);

    /// <summary>
    /// Creates a private lobby from mode select and returns the code it shows.
    /// </summary>
    private static string OpenLobby()
    {
        Load("Menu");
        Press("vsButton", "privateGameButton", "createLobbyButton");
        // Both must hold before the code is read: the state alone switches to Lobby, and the red
        // first name shows that the player list has been drawn.
        RunUntil(() => Menu.state == MenuControllerState.Lobby && Find("LobbyName1").GetComponent<TextMeshProUGUI>().color.Equals(red), what: "the lobby");
        return Text("LobbyCode");
    }

    /// <summary>
    /// Counts the buzzer one-shots the menu has played. Tests compare exact counts, so each refused
    /// action must play it exactly once.
    /// </summary>
    private static int Buzzers => Menu.audioSource.oneShots.Count(x => x == Menu.buzzerClip);

    /// <summary>
    /// Only active PlayerMessageHandler objects are counted, so Lines matches the chat lines shown
    /// on screen.
    /// </summary>
    private static PlayerMessageHandler[] Lines => Object.FindObjectsOfType<PlayerMessageHandler>(false);

    [Fact]
    public void M4_CreatedLobbyShowsTheServersCodeAndTheNameAndHalvesTheMusic()
    {
        // The music is off when the lobby halves it, and turned up afterwards.
        Settings(x => x.musicVolume = 0);
        string code = OpenLobby();
        Assert.Equal("Me", Text("LobbyName1"));
        // The code is the server's: a player joining it finds this one there.
        using Peer peer = Peer.Lobby(code);
        JObject update = null;
        // RunUntil runs the lambda every frame. The assignment keeps the first LobbyUpdated the
        // peer takes, so its first player's name can be read afterwards.
        RunUntil(() => (update = peer.Take("LobbyUpdated")) != null);
        Assert.Equal("Me", (string)update["data"]["players"][0]["name"]);
        Run(1);
        // With the music saved at 0, setting the slider to 0.8 in the lobby must give the loop
        // half of it, 0.4, compared to three decimals.
        Menu.musicVolumeSlider.value = 0.8f;
        Run(0.1f);
        Assert.Equal(0.4f, Find("MusicLoop").GetComponent<AudioSource>().volume, 3);
    }

    [Fact]
    public void M5_JoinsALobbyByTypedCode()
    {
        // The lobby is made outside the menu, so the peer is in slot 1 and the player joins
        // second, shown in LobbyName2.
        string code = CreateLobby();
        using Peer peer = Peer.Lobby(code);
        Load("Menu");
        JoinByCode(code);
        RunUntil(() => Menu.state == MenuControllerState.Lobby && Text("LobbyName2") == "Me");
        Assert.Equal(code, Text("LobbyCode"));
        Assert.Equal("Peer", Text("LobbyName1"));
        // The peer must also receive an update with two players, not only the menu.
        RunUntil(() => peer.Take("LobbyUpdated", m => m["data"]["players"].Count() == 2) != null);
    }

    [Fact]
    public void M5_ARefusedCodeEndsOnModeSelectWithTheErrorAndTheBuzzer()
    {
        Load("Menu");
        // The server refuses this code. The menu must land on mode select with the refusal text,
        // the vs button shown again, and exactly one buzzer.
        JoinByCode("0000");
        RunUntil(() => Menu.state == MenuControllerState.GameModeSelectError);
        Assert.Equal("Cannot join running game", Text("PlayerModeError"));
        Assert.NotNull(Find("vsButton"));
        Assert.Equal(1, Buzzers);
    }

    [Fact]
    public void M6_NamesInTheirColoursAndChat()
    {
        string code = OpenLobby();
        using Peer peer = Peer.Lobby(code);
        RunUntil(() => Text("LobbyName2") == "Peer");
        Assert.Equal(red, Find("LobbyName1").GetComponent<TextMeshProUGUI>().color);
        Assert.Equal(blue, Find("LobbyName2").GetComponent<TextMeshProUGUI>().color);

        TMP_InputField input = Find("lobbyMessageInput").GetComponent<TMP_InputField>();
        // An empty submit adds no line.
        input.onSubmit.Invoke("");
        Assert.Empty(Lines);
        input.text = "hello";
        // Submitting adds the own line and clears the input field.
        input.onSubmit.Invoke(input.text);
        // The own line shows at once, before any answer of the server.
        Assert.Equal("Me hello", Lines.Select(x => x.nameText.text + " " + x.messageText.text).Single());
        Assert.Equal("", input.text);
        JObject chat = null;
        RunUntil(() => (chat = peer.Take("ChatMessage")) != null);
        Assert.Equal("hello", (string)chat["data"]);

        // A line that does not read as text is dropped; the next one still shows.
        expectErrors = true;
        // This first message carries an array as data, which cannot be read as text. expectErrors
        // stops Dispose from failing on the logged exception. Only the second message becomes a
        // line, so two lines means "Me hello" and "Peer hi".
        peer.Send("ChatMessage", new[] { "hi" });
        peer.Send("ChatMessage", "hi");
        RunUntil(() => Lines.Length == 2);
        PlayerMessageHandler line = Lines.Last();
        Assert.Equal("Peer hi", line.nameText.text + " " + line.messageText.text);
        // The peer's name takes its slot colour, blue for the second player.
        Assert.Equal(blue, line.nameText.color);
    }

    [Fact]
    public void M6_HostSetsRoundsAndTimerAndThePeerSeesEachChange()
    {
        string code = OpenLobby();
        using Peer peer = Peer.Lobby(code);
        RunUntil(() => Text("LobbyName2") == "Peer");
        // Waits until the peer has taken a LobbyUpdated whose data[key] deep-equals the value, and
        // until the menu shows the change. The ??= keeps the first match, so later frames wait
        // only for shown().
        void Seen(string key, JToken value, System.Func<bool> shown)
        {
            JObject update = null;
            RunUntil(() => (update ??= peer.Take("LobbyUpdated", m => JToken.DeepEquals(m["data"][key], value))) != null && shown(), what: key + " " + value);
        }
        Press("roundsUpButton");
        Seen("roundCount", 5, () => Menu.currentLobby.roundCount == 5 && Find("Rounds5") != null);
        Press("roundsUpButton");
        Seen("roundCount", 7, () => Menu.currentLobby.roundCount == 7 && Find("Rounds7") != null);
        // At 7 a further up is refused: the count stays and one buzzer plays.
        Press("roundsUpButton");
        Assert.Equal(1, Buzzers);
        // The preset shown at 7 goes on to 3.
        Press("rounds7Button");
        Seen("roundCount", 3, () => Menu.currentLobby.roundCount == 3 && Find("Rounds3") != null);
        // At 3 a down is refused too, which is the second buzzer. The arrows move in steps of 2
        // between 3 and 7.
        Press("roundsDownButton");
        Assert.Equal(2, Buzzers);

        // Both the server's lobby and the toggle's own isOn must read true.
        Press("useTimer");
        Seen("useTimer", true, () => Menu.currentLobby.useTimer);
        Assert.True(Find("useTimer").GetComponent<UnityEngine.UI.Toggle>().isOn);
    }

    [Fact]
    public void M6_OnlyTheHostChangesTheLobbyAndTheHostsStartTakesThePlayerToTheTable()
    {
        string code = CreateLobby();
        using Peer peer = Peer.Lobby(code);
        Load("Menu");
        JoinByCode(code);
        RunUntil(() => Menu.state == MenuControllerState.Lobby && Text("LobbyName2") == "Me");
        // As the second player, not the host, the round arrows are hidden. The preset, timer and
        // start objects are still shown, because Click asserts that, but they must do nothing.
        Assert.Null(Find("roundsUpButton"));
        Assert.Null(Find("roundsDownButton"));
        Click("rounds3Button");
        Click("useTimer");
        Click("LobbyStartButton");
        UnityEngine.UI.Toggle timer = Find("useTimer").GetComponent<UnityEngine.UI.Toggle>();
        Assert.False(timer.isOn);

        // The host's changes show here.
        peer.Send("LobbyRoundChange", 7);
        peer.Send("SetTimer", true);
        RunUntil(() => Find("Rounds7") != null && timer.isOn);
        // None of those clicks reached the peer: there is no update to 5 rounds and no Start.
        Assert.Null(peer.Take("LobbyUpdated", m => (int)m["data"]["roundCount"] == 5));
        Assert.Null(peer.Take("Start"));

        peer.Send("Start");
        // The host's Start takes the player to the online table with the peer as opponent1 and the
        // lobby code as gameId.
        RunUntil(() => Table != null && Table.opponent1.nameText.text == "Peer", what: "the online table");
        Assert.True(GameManager.multiplayer);
        Assert.Equal(code, GameManager.gameId);
    }

    [Fact]
    public void M6_StartShowsWithTwoPlayersAndTakesBothToTheTable()
    {
        string code = OpenLobby();
        // Start is hidden while the host is alone. Once the peer is in, pressing it must send
        // Start to the peer and seat both players at the table.
        Assert.Null(Find("LobbyStartButton"));
        using Peer peer = Peer.Lobby(code);
        Press("LobbyStartButton");
        RunUntil(() => peer.Take("Start") != null);
        RunUntil(() => Table != null && Table.opponent1.nameText.text == "Peer", what: "the online table");
        Assert.True(GameManager.multiplayer);
        Assert.Equal(code, GameManager.gameId);
    }

    [Fact]
    public void M6_D1_BackLeavesTheLobbyAndClearsTheDiscordParty()
    {
        string code = OpenLobby();
        using Peer peer = Peer.Lobby(code);
        // While in a lobby of two, the presence shows a party named by the code with 2 of 4
        // places, and a join secret made of the code plus " join".
        string party = "party \"" + code + "\" 2/4, join secret \"" + code + " join\"";
        RunUntil(() => Log.Contains(party), what: "the party in the presence");
        Press("LobbyBackButton");
        RunUntil(() => peer.Take("LobbyUpdated", m => m["data"]["players"].Count() == 1) != null);
        RunUntil(() => Find("createLobbyButton") != null);
        // Only the log after the last party line is searched, so the empty party must be printed
        // after leaving.
        Assert.Contains("party \"\" 0/0, join secret \"\"", Log.Substring(Log.LastIndexOf(party)));
    }

    [Fact]
    public void M7_PublicSearchPairsThePlayerWithThePeerAtOneTable()
    {
        Load("Menu");
        Press("vsButton", "publicGameButton");
        RunUntil(() => Find("PublicLobbySearchingBackButton") != null);
        using Peer peer = new Peer(http + "searchingforplayers");
        peer.Send("Hello");
        JObject found = null;
        RunUntil(() => (found = peer.Take(null)) != null);
        RunUntil(() => Table != null, what: "the online table");
        Assert.True(GameManager.multiplayer);
        Assert.Equal((string)found["lobbyToUse"], GameManager.gameId);
        // The peer's table joins the same lobby: both sit at one table.
        using Peer player = Peer.Lobby((string)found["lobbyToUse"]);
        player.Send("SetRoundCount", 1);
        // The match is running when the table shows the peer's name and the round text 1/3.
        RunUntil(() => Table.opponent1.nameText.text == "Peer" && Table.roundHandler.text.text == "1/3", what: "the match");
    }

    [Fact]
    public void M7_BackCancelsTheSearch()
    {
        Load("Menu");
        Press("vsButton", "publicGameButton");
        // Waits for the server's log line that the player is searching, so Back cancels a live
        // search.
        RunUntil(() => Log.Contains("Search: 1 waiting"));
        Press("PublicLobbySearchingBackButton");
        RunUntil(() => Menu.searchOpponentWSClosed && Find("privateGameButton") != null);
        using Peer peer = new Peer(http + "searchingforplayers");
        peer.Send("Hello");
        Run(2);
        // A later searcher, given 2 s, is paired with no one, and no error line shows.
        Assert.Null(peer.Take(null));
        Assert.Null(Find("PlayerModeError"));
    }

    [Fact]
    public void M8_AnUnreachableServerGivesTheErrorLineWithTheBuzzer()
    {
        // Port 0 takes a free port from the system. Stopping the listener at once leaves a URL
        // where nothing accepts, so the connection fails.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        listener.Stop();
        Settings(x => x.serverHttpUrl = url);
        Load("Menu");
        Press("vsButton", "privateGameButton", "createLobbyButton");
        RunUntil(() => Menu.state == MenuControllerState.GameModeSelectError);
        Assert.Equal("Multiplayer server not reachable", Text("PlayerModeError"));
        Assert.Equal(1, Buzzers);
    }

    [Fact]
    public void D2_ADiscordJoinInTheMenuJoinsThatLobby()
    {
        string code = CreateLobby();
        using Peer peer = Peer.Lobby(code);
        Load("Menu");
        Run(0.5f);
        // The join secret is the code plus " join", as in the party presence. The menu joins that
        // lobby as the second player.
        ActivityManager.RaiseJoin(code + " join");
        RunUntil(() => Menu.state == MenuControllerState.Lobby && Text("LobbyName2") == "Me");
        Assert.Equal(code, Text("LobbyCode"));
    }

    [Fact]
    public void D2_ADiscordJoinInALobbyMovesToThatLobby()
    {
        // Already in its own lobby, the player moves to a second one. 3 s later the state is still
        // Lobby with no buzzer, so leaving the first lobby is not treated as an error.
        OpenLobby();
        string code = CreateLobby();
        using Peer peer = Peer.Lobby(code);
        ActivityManager.RaiseJoin(code + " join");
        RunUntil(() => Text("LobbyCode") == code && Text("LobbyName2") == "Me");
        // Leaving the first lobby is no error.
        Run(3);
        Assert.Equal(MenuControllerState.Lobby, Menu.state);
        Assert.Equal(0, Buzzers);
    }

    [Fact]
    public void D2_TheOldLobbysLateCloseLeavesTheNewPartyAndSocket()
    {
        // The first lobby's server answers the player's close only once the test lets it.
        ManualResetEventSlim answer = new ManualResetEventSlim();
        WebApplication slow = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
        slow.UseWebSockets();
        slow.Map("/lobbies/{code}", async context =>
        {
            WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
            // Reads until the client's close frame, then holds the reply on the event. The first
            // lobby's close therefore completes only when the test sets it.
            while ((await socket.ReceiveAsync(new byte[1024], default)).MessageType != WebSocketMessageType.Close) { }
            await System.Threading.Tasks.Task.Run(answer.Wait);
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", default);
        });
        slow.StartAsync().Wait();
        Settings(x => x.serverWSUrl = "ws" + slow.Urls.First().Substring(4) + "/");
        Load("Menu");
        Run(0.5f);
        // Any code works, because this server accepts every path under /lobbies.
        Menu.JoinLobby("SLOW");
        RunUntil(() => Menu.state == MenuControllerState.Lobby && Log.Contains("Lobby Websocket opened"), what: "the first lobby");
        HybridWebSocket.WebSocket old = Menu.lobbyWS;

        // The same cut turns the shared server's http address back into ws for the second lobby.
        Settings(x => x.serverWSUrl = "ws" + http.Substring(4));
        string code = CreateLobby();
        using Peer peer = Peer.Lobby(code);
        ActivityManager.RaiseJoin(code + " join");
        string party = "party \"" + code + "\" 2/4";
        RunUntil(() => Log.Contains(party), what: "the new party");
        // The old socket gets its close answer only after the new party is printed. The late close
        // must then neither clear that party nor mark the current lobby socket closed.
        answer.Set();
        RunUntil(() => old.GetState() == HybridWebSocket.WebSocketState.Closed, what: "the old close");
        // The sleep and the extra frames give any late close handling time to run before the
        // checks.
        Thread.Sleep(200);
        Run(0.5f);
        Assert.DoesNotContain("party \"\" 0/0", Log.Substring(Log.LastIndexOf(party)));
        Assert.False(Menu.lobbyWSClosed);
        slow.DisposeAsync().AsTask().Wait();
    }

    [Fact]
    public void D2_ADiscordInviteDuringAGameQuitsItAndTheMenuJoinsThatLobby()
    {
        string code = CreateLobby();
        using Peer peer = Peer.Lobby(code);
        Load("Menu");
        Press("noFriendsButton");
        // A single-player table is running when the invite arrives. The table must go away and the
        // menu must join the invited lobby as the second player.
        RunUntil(() => Table != null && GameManager.inGame, what: "the table");
        ActivityManager.RaiseInvite(code);
        RunUntil(() => Table == null && Menu.state == MenuControllerState.Lobby && Text("LobbyName2") == "Me", what: "the lobby");
        Assert.Equal(code, Text("LobbyCode"));
    }

    [Fact]
    public void D2_AJoinRequestIsRefusedWhenTheLobbyIsFull()
    {
        string code = CreateLobby();
        // Three peers plus the player fill the four slots, which puts the player in LobbyName4.
        // These peers are disposed at the end rather than by using.
        Peer[] peers = Enumerable.Range(1, 3).Select(i => Peer.Lobby(code, "Peer" + i)).ToArray();
        Load("Menu");
        JoinByCode(code);
        RunUntil(() => Menu.state == MenuControllerState.Lobby && Text("LobbyName4") == "Me");
        ActivityManager.RaiseJoinRequest(7, "Friend");
        // Waiting for any answer first and then checking for No makes a Yes fail the assertion
        // rather than time out.
        RunUntil(() => Log.Contains("join request of user 7 answered"));
        Assert.Contains("join request of user 7 answered No", Log);
        foreach (Peer peer in peers) peer.Dispose();
    }
}
