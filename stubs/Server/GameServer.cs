// Stands in for the game's server: it hands out private lobby codes, pairs players who search for
// a public match, and keeps the lobbies in memory, relaying their players' messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The shapes the clients parse (src/Websocket.cs), as far as the server fills them.
/// </summary>
internal class PlayerFound
{
    public string lobbyToUse = "";
    public int opponentsInLobby = 1;
}

internal class Lobby
{
    public string id = "";
    public string host = "";
    public int betMultiplier = 1;
    public List<LobbyPlayer> players = new List<LobbyPlayer>();
    public bool isPrivate;
    public bool useTimer;
    public int currentRound;
    public int roundCount = 3;
    public bool inProgress;
}

internal class LobbyPlayer
{
    public string name = "";
    public string id = "";
    public bool registered = true;
    public LobbyPlayerColor color;
    public bool inGame;
    public int coins;
    /// <summary>
    /// The client's PlayerNumber enum by number: P1 is 0.
    /// </summary>
    public int playerNumber;
    /// <summary>
    /// The player's open socket; null while a player of a started lobby is away.
    /// </summary>
    [JsonIgnore]
    public WebSocket socket;
    /// <summary>
    /// The round this player's table last said it began (SetRoundCount); 0 before its first.
    /// </summary>
    [JsonIgnore]
    public int round;
}

internal class LobbyPlayerColor
{
    public float r, g, b;
}

public static class GameServer
{
    // Every change of the lobbies, and every send, happens under this gate.
    private static SemaphoreSlim gate = new SemaphoreSlim(1, 1);
    private static Dictionary<string, Lobby> lobbies = new Dictionary<string, Lobby>();
    private static List<WebSocket> searchers = new List<WebSocket>();
    private static Random random = new Random();
    // One colour per seat, P1 to P4.
    private static float[][] colors = { new[] { 1f, 0.3f, 0.3f }, new[] { 0.3f, 0.5f, 1f }, new[] { 0.3f, 0.9f, 0.3f }, new[] { 1f, 0.85f, 0.2f } };

    public static void Main(string[] args)
    {
        Create(args).Run();
    }

    public static WebApplication Create(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        WebApplication app = builder.Build();
        app.UseWebSockets();
        app.MapGet("/api/createlobby/", async context =>
        {
            Lobby lobby = null;
            await Locked(() => { lobby = NewLobby(true); return Task.CompletedTask; });
            await context.Response.WriteAsync(JsonConvert.SerializeObject(new PlayerFound { lobbyToUse = lobby.id }));
        });
        app.Map("/searchingforplayers", async context => await Search(await context.WebSockets.AcceptWebSocketAsync()));
        app.Map("/lobbies/{code}", async context => await Join(await context.WebSockets.AcceptWebSocketAsync(), (string)context.Request.RouteValues["code"]));
        return app;
    }

    private static async Task Locked(Func<Task> work)
    {
        await gate.WaitAsync();
        try { await work(); } finally { gate.Release(); }
    }

    private static Lobby NewLobby(bool isPrivate)
    {
        string code;
        do code = new string(Enumerable.Range(0, 4).Select(i => (char)('A' + random.Next(26))).ToArray());
        while (lobbies.ContainsKey(code));
        // A public match starts as soon as its lobby exists.
        Lobby lobby = new Lobby { id = code, isPrivate = isPrivate, inProgress = !isPrivate };
        lobbies[code] = lobby;
        Console.WriteLine("Lobby " + code + " created, " + (isPrivate ? "private" : "public"));
        return lobby;
    }

    /// <summary>
    /// A searcher's only message is its Hello; then it waits, and two waiting share a new public
    /// lobby. The searchers close their sockets themselves.
    /// </summary>
    private static async Task Search(WebSocket socket)
    {
        while (await Receive(socket) != null)
        {
            await Locked(async () =>
            {
                if (!searchers.Contains(socket)) searchers.Add(socket);
                Console.WriteLine("Search: " + searchers.Count + " waiting");
                if (searchers.Count < 2) return;
                Lobby lobby = NewLobby(false);
                foreach (WebSocket searcher in searchers)
                    await Send(searcher, new PlayerFound { lobbyToUse = lobby.id, opponentsInLobby = 1 });
                searchers.Clear();
            });
        }
        await Locked(() => { searchers.Remove(socket); return Answer(socket); });
    }

    private static async Task Join(WebSocket socket, string code)
    {
        Lobby lobby = null;
        await Locked(() => { lobbies.TryGetValue(code, out lobby); return Task.CompletedTask; });
        if (lobby == null)
        {
            Console.WriteLine("Lobby " + code + ": no such lobby, closed");
            await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "No such lobby", CancellationToken.None);
            return;
        }
        string message;
        while ((message = await Receive(socket)) != null)
        {
            await Locked(() => Handle(lobby, socket, message));
        }
        await Locked(async () =>
        {
            LobbyPlayer player = lobby.players.Find(x => x.socket == socket);
            // A started lobby keeps its players until they disconnect: the table connects again.
            if (player != null && lobby.inProgress) player.socket = null;
            else if (player != null) await Remove(lobby, player);
            await Answer(socket);
        });
    }

    private static async Task Handle(Lobby lobby, WebSocket socket, string message)
    {
        JObject msg = JObject.Parse(message);
        string type = (string)msg["type"];
        LobbyPlayer player = lobby.players.Find(x => x.id == (string)msg["id"]);
        Console.WriteLine("Lobby " + lobby.id + ": " + type + " from " + msg["name"]);
        switch (type)
        {
            case "Hello":
            case "GameReady":
                if (player == null)
                {
                    // Seats go in order of arrival, the first free one; a full lobby is closed.
                    if (lobby.players.Count == 4)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.PolicyViolation, "Lobby full", CancellationToken.None);
                        return;
                    }
                    int seat = Enumerable.Range(0, 4).First(i => !lobby.players.Any(x => x.playerNumber == i));
                    player = new LobbyPlayer { id = (string)msg["id"], playerNumber = seat, color = new LobbyPlayerColor { r = colors[seat][0], g = colors[seat][1], b = colors[seat][2] } };
                    lobby.players.Add(player);
                    lobby.host = lobby.players[0].id;
                }
                player.name = (string)msg["name"];
                player.socket = socket;
                player.inGame |= type == "GameReady";
                break;
            case "LobbyRoundChange":
                lobby.roundCount = (int)msg["data"];
                break;
            case "SetTimer":
                lobby.useTimer = (bool)msg["data"];
                break;
            case "SetRoundCount":
                // Every table counts the rounds itself and goes on from the lobby's count. The
                // lobby's round is the one that every table has begun, so that a table that has
                // yet to begin it is not sent it early and counts it a second time.
                player.round = (int)msg["data"];
                lobby.currentRound = lobby.players.Min(x => x.round);
                break;
            case "LobbyBetChange":
                lobby.betMultiplier = (int)msg["data"];
                break;
            case "MyCoins":
                player.coins = (int)msg["data"];
                await Forward(lobby, socket, message);
                break;
            case "Disconnect":
                await Remove(lobby, player);
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Disconnected", CancellationToken.None);
                return;
            case "Start":
                lobby.inProgress = true;
                await Forward(lobby, socket, message);
                return;
            case "ChatMessage":
            case "SelectedCardsChanged":
            case "DrawHoldPressed":
            case "MyCards":
            case "ReadyForNextRound":
                await Forward(lobby, socket, message);
                return;
            default:
                return;
        }
        await Updated(lobby);
    }

    private static async Task Remove(Lobby lobby, LobbyPlayer player)
    {
        lobby.players.Remove(player);
        Console.WriteLine("Lobby " + lobby.id + ": " + player.name + " left");
        if (lobby.players.Count == 0)
        {
            lobbies.Remove(lobby.id);
            Console.WriteLine("Lobby " + lobby.id + " removed");
            return;
        }
        lobby.host = lobby.players[0].id;
        await Updated(lobby);
    }

    private static async Task Updated(Lobby lobby)
    {
        foreach (LobbyPlayer player in lobby.players)
            await Send(player.socket, new { type = "LobbyUpdated", data = lobby, id = "", name = "" });
    }

    /// <summary>
    /// Sends the message as it came to the lobby's other players.
    /// </summary>
    private static async Task Forward(Lobby lobby, WebSocket sender, string message)
    {
        foreach (LobbyPlayer player in lobby.players.Where(x => x.socket != sender))
            await Send(player.socket, message);
    }

    private static async Task Send(WebSocket socket, object message)
    {
        if (socket?.State != WebSocketState.Open) return;
        string text = message as string ?? JsonConvert.SerializeObject(message);
        try
        {
            await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (WebSocketException)
        {
            // A player that dropped is removed once its own socket reports the close.
        }
    }

    /// <summary>
    /// One whole text message, or null once the socket closed or dropped.
    /// </summary>
    private static async Task<string> Receive(WebSocket socket)
    {
        byte[] buffer = new byte[8192];
        MemoryStream message = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            try
            {
                result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
            }
            catch (WebSocketException)
            {
                return null;
            }
            if (result.MessageType == WebSocketMessageType.Close) return null;
            message.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        return Encoding.UTF8.GetString(message.ToArray());
    }

    /// <summary>
    /// Answers a close that the client began.
    /// </summary>
    private static Task Answer(WebSocket socket)
    {
        if (socket.State != WebSocketState.CloseReceived) return Task.CompletedTask;
        return socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
    }
}
