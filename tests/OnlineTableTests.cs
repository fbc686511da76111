using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The online card table (O1-O4) against a peer that plays as a client does.
/// </summary>
public class OnlineTableTests : OnlineTest
{
    private static readonly int[] fiveStars = { 5, 5, 5, 5, 5 };

    /// <summary>
    /// The peer hosts a lobby with the given changes, the player joins it by code, and the peer
    /// starts with 30 coins: both go to the table, the peer's first, which begins round 1 (as a
    /// client's table does once the lobby lists an opponent). Returns once the first deal is done.
    /// </summary>
    private static Peer Match(params (string type, object data)[] changes) => Match(1, changes)[0];

    /// <summary>
    /// As Match, with more peers in the lobby before the player (Peer2, Peer3), each at 30 coins.
    /// </summary>
    private static Peer[] Match(int count, params (string type, object data)[] changes)
    {
        string code = CreateLobby();
        Peer[] peers = Enumerable.Range(1, count).Select(i => Peer.Lobby(code, i == 1 ? "Peer" : "Peer" + i)).ToArray();
        Load("Menu");
        JoinByCode(code);
        RunUntil(() => Menu.state == MenuControllerState.Lobby && Text("LobbyName" + (count + 1)) == "Me");
        foreach ((string type, object data) in changes) peers[0].Send(type, data);
        foreach (Peer peer in peers)
        {
            peer.Send("MyCoins", 30);
            if (peer == peers[0]) peer.Send("Start");
            peer.Send("GameReady");
            peer.Send("SetRoundCount", 1);
        }
        Dealt();
        return peers;
    }

    private static void Dealt() => RunUntil(() => Table != null && Table.state == GameManagerState.DealDone, what: "the deal");

    private static string Face(Cards card) => card.GetComponent<UnityEngine.UI.Image>().sprite.name;

    private static JObject Receive(Peer peer, string type, System.Func<JObject, bool> where = null)
    {
        JObject message = null;
        RunUntil(() => (message = peer.Take(type, where)) != null, what: type);
        return message;
    }

    /// <summary>
    /// The rest of a dealt round: both hold, the peer answers the player's hand with its own; then
    /// the coins are settled.
    /// </summary>
    private static void Round(Peer peer, int[] hand)
    {
        peer.Send("DrawHoldPressed");
        Engine.PressKey(KeyCode.Space);
        Receive(peer, "MyCards");
        peer.Send("MyCards", hand);
        Receive(peer, "ReadyForNextRound");
    }

    [Fact]
    public void O1_D1_ARoundAgainstThePeer()
    {
        using Peer peer = Match();
        GameManager table = Table;
        Opponent seat = table.opponent1;
        Assert.Equal("Peer", seat.nameText.text);
        Assert.Equal(new Color(1, 0.3f, 0.3f), seat.nameText.color);
        Assert.Equal("1/3", table.roundHandler.text.text);
        Assert.Null(Find("countDown"));
        Assert.Contains("Playing online with a party of 2", Log);
        // Dealt: the player's cards face up, the peer's face down.
        Assert.All(table.playerCardManager.cards, x => Assert.Equal(x.GetCardType().ToString(), Face(x)));
        Assert.All(seat.cardSetManager.cards, x => Assert.Equal("Back", Face(x)));

        // The peer's selection and draw show on its seat.
        peer.Send("SelectedCardsChanged", new[] { 0, 2 });
        RunUntil(() => seat.cardSetManager.selectedCards == 2);
        Assert.Equal(CardState.Selected, seat.cardSetManager.cards[2].state);
        peer.Send("DrawHoldPressed");
        RunUntil(() => seat.cardSetManager.state != CardSetManagerState.Select);

        // The player's selection and hold reach the peer.
        Click("Card2");
        Assert.Equal(new[] { 1 }, Receive(peer, "SelectedCardsChanged", m => m["data"].Any())["data"].ToObject<int[]>());
        Click("Card2");
        Assert.Empty(Receive(peer, "SelectedCardsChanged")["data"]);
        Engine.PressKey(KeyCode.Space);
        Receive(peer, "DrawHoldPressed");

        // The final hands are exchanged and scored alike: the peer's five stars win 16 x 1 coins.
        JObject mine = Receive(peer, "MyCards");
        Assert.Equal(table.playerCardManager.cards.Select(x => (int)x.GetCardType()), mine["data"].ToObject<int[]>());
        peer.Send("MyCards", fiveStars);
        Receive(peer, "ReadyForNextRound");
        Assert.All(seat.cardSetManager.cards, x => Assert.Equal("Star", Face(x)));
        Assert.Equal(Score.FiveOfAKind, seat.cardSetManager.score);
        Assert.Equal(peer.id, table.winnerId);
        Assert.Equal("14", table.playerCoins.text.text);
        Assert.Equal("46", seat.coinUI.text.text);

        // The next round waits for the peer.
        Run(2);
        Assert.Equal(GameManagerState.WaitingForOpponents, table.state);
        peer.Send("MyCoins", 46);
        peer.Send("ReadyForNextRound");
        peer.Send("SetRoundCount", 2);
        Dealt();
        Assert.Equal("2/3", table.roundHandler.text.text);
    }

    [Fact]
    public void O1_ALoserHoldingLessThanTheCostPaysAllItHasAndTheMatchEndsWithTheWinnersBanner()
    {
        // Five stars at a bet of 2 cost 32: the player pays its 30, the peer gets exactly 30.
        using Peer peer = Match(("LobbyBetChange", 2));
        Round(peer, fiveStars);
        Assert.Equal("0", Table.playerCoins.text.text);
        Assert.Equal("60", Table.opponent1.coinUI.text.text);
        // Each table begins the next round once both are ready, the peer's as it sends its ready:
        // all three rounds are played.
        for (int round = 2; round <= 3; round++)
        {
            peer.Send("MyCoins", 60);
            peer.Send("ReadyForNextRound");
            peer.Send("SetRoundCount", round);
            RunUntil(() => Table.state == GameManagerState.DealDone || Table.state == GameManagerState.ShowWinnerRemoveUI, what: "the deal");
            Assert.Equal(GameManagerState.DealDone, Table.state);
            Round(peer, fiveStars);
        }
        Assert.Equal("60", Table.opponent1.coinUI.text.text);
        peer.Send("ReadyForNextRound");
        peer.Send("SetRoundCount", 4);
        // The peer sits in seat P1.
        RunUntil(() => Find("WinnerP1") != null, what: "the winner's banner");
        RunUntil(() => Table == null && Find("vsButton") != null, what: "the menu");
    }

    [Fact]
    public void O1_TheWinnerGetsTheCoinsOfEveryLoser()
    {
        Peer[] peers = Match(2);
        foreach (Peer peer in peers) peer.Send("DrawHoldPressed");
        Engine.PressKey(KeyCode.Space);
        Receive(peers[0], "MyCards");
        peers[0].Send("MyCards", fiveStars);
        peers[1].Send("MyCards", new[] { 0, 1, 2, 3, 4 });
        Receive(peers[0], "ReadyForNextRound");
        // Five stars cost each loser 16: the player and Peer2 pay 16 each, Peer gets both.
        Assert.Equal("14", Table.playerCoins.text.text);
        Assert.Equal("14", Table.opponents[peers[1].id].coinUI.text.text);
        Assert.Equal("62", Table.opponents[peers[0].id].coinUI.text.text);
        // One coin sound a tick, not one a loser.
        Assert.Equal(16, Table.audioSource.oneShots.Count(x => x == Table.coinCountUp.coins[0].coinClip));
        foreach (Peer peer in peers) peer.Dispose();
    }

    [Fact]
    public void O2_TheTimerDrawsForThePlayerAfter30Seconds()
    {
        using Peer peer = Match(("SetTimer", true));
        Run(10);
        Assert.Equal("20", Text("countDown"));
        Run(19);
        Assert.Null(peer.Take("DrawHoldPressed"));
        Receive(peer, "DrawHoldPressed");
        Assert.Null(Find("countDown"));
    }

    [Fact]
    public void O3_ChatAtTheTable()
    {
        using Peer peer = Match();
        TMPro.TMP_InputField input = Find("messageInput").GetComponent<TMPro.TMP_InputField>();
        input.text = "gg";
        input.onSubmit.Invoke(input.text);
        Assert.Equal("gg", (string)Receive(peer, "ChatMessage")["data"]);
        expectErrors = true;
        peer.Send("ChatMessage", new[] { "wp" });
        peer.Send("ChatMessage", "wp");
        RunUntil(() => Object.FindObjectsOfType<PlayerMessageHandler>(false).Length == 2);
        Assert.Equal(new[] { "Me gg", "Peer wp" }, Object.FindObjectsOfType<PlayerMessageHandler>(false).Select(x => x.nameText.text + " " + x.messageText.text));
    }

    [Fact]
    public void O4_QuitTellsTheServer()
    {
        using Peer peer = Match();
        Receive(peer, "LobbyUpdated", m => m["data"]["players"].Count() == 2);
        Engine.PressKey(KeyCode.Escape);
        Run(0.1f);
        Click("quitButton");
        Receive(peer, "LobbyUpdated", m => m["data"]["players"].Count() == 1);
        RunUntil(() => Table == null && Find("vsButton") != null, what: "the menu");
    }

    [Fact]
    public void O4_ThePeersDisconnectIsSeenAsALeave()
    {
        using Peer peer = Match();
        peer.Send("Disconnect");
        RunUntil(() => !Table.opponent1.seat.activeInHierarchy);
        Assert.Equal("", Text("NameP1"));
        Assert.Contains(Table.leaveClip, Table.audioSource.oneShots);
        // Within ten seconds of joining, the table stays; once they have passed, it goes to the
        // error scene, though no later lobby update comes.
        Run(1);
        Assert.NotNull(Table);
        RunUntil(() => Find("ErrorController") != null, 1000, "the error scene");
    }

    [Fact]
    public void O4_ATableLeftWithoutOpponentsAfterTenSecondsGoesToTheErrorScene()
    {
        using Peer peer = Match();
        System.DateTime until = System.DateTime.Now.AddSeconds(10);
        RunUntil(() => System.DateTime.Now > until, 1000);
        Assert.NotNull(Table);
        peer.Send("Disconnect");
        RunUntil(() => Find("ErrorController") != null, what: "the error scene");
    }

    [Fact]
    public void O4_AServerClosingTheSocketGoesToTheErrorScene()
    {
        // The player's table talks to a second server on the same lobbies, which then stops (its
        // aborted sockets are not logged).
        Microsoft.AspNetCore.Builder.WebApplication server = GameServer.Create(new[] { "--urls", "http://127.0.0.1:0",
            "--Logging:LogLevel:Microsoft.AspNetCore.Server.Kestrel=None" });
        server.StartAsync().Wait();
        Settings(x => x.serverWSUrl = "ws" + server.Urls.First().Substring(4) + "/");
        using Peer peer = Match();
        server.DisposeAsync().AsTask().Wait();
        RunUntil(() => Find("ErrorController") != null, what: "the error scene");
    }
}
