using System;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// The online jobs run against the server stand-in, started in this process on a free loopback
/// port that the settings point at. The game is one player; a Peer speaks the clients' messages.
/// </summary>
public abstract class OnlineTest : GameTest
{
    private static WebApplication server;
    internal static string http;

    protected OnlineTest()
    {
        if (server == null)
        {
            server = GameServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().Wait();
            http = server.Urls.First() + "/";
        }
        Settings(x =>
        {
            x.serverHttpUrl = http;
            x.serverWSUrl = "ws" + http.Substring(4);
            x.username = "Me";
        });
    }

    protected static MenuController Menu => Get<MenuController>();

    /// <summary>
    /// Steps frames until the condition holds, a millisecond apart so that the sockets keep up;
    /// fails after the given game time, but not before ten real seconds.
    /// </summary>
    protected static new void RunUntil(Func<bool> condition, float seconds = 30, string what = "condition")
    {
        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        for (float t = 0; !condition(); t += 1 / 30f)
        {
            Assert.True(t < seconds || clock.Elapsed.TotalSeconds < 10, "timed out waiting for " + what);
            UnityEngine.Engine.Step(1 / 30f);
            Thread.Sleep(1);
        }
    }

    /// <summary>
    /// The card table's GameManager, null outside the table.
    /// </summary>
    protected static GameManager Table => UnityEngine.Object.FindObjectsOfType<GameManager>(true).FirstOrDefault();

    protected static string Text(string name) => Find(name).GetComponent<TMPro.TextMeshProUGUI>().text;

    /// <summary>
    /// Clicks each named menu control in turn, once it is shown and no fade is running.
    /// </summary>
    protected static void Press(params string[] names)
    {
        foreach (string name in names)
        {
            RunUntil(() => Find(name) != null && Menu.state != MenuControllerState.None && Menu.state != MenuControllerState.WaitForFadeThenTransition, what: name);
            Click(name);
        }
    }

    /// <summary>
    /// From the menu's mode select, joins a lobby by its typed code.
    /// </summary>
    protected static void JoinByCode(string code)
    {
        Press("vsButton", "privateGameButton", "joinLobbyButton");
        RunUntil(() => Find("privateLobbyJoinLobbyID") != null && Menu.state == MenuControllerState.PrivateLobbyJoin);
        Find("privateLobbyJoinLobbyID").GetComponent<TMPro.TMP_InputField>().text = code;
        Press("privateLobbyJoinArrowButton");
    }

    protected static string CreateLobby() =>
        JObject.Parse(new HttpClient().GetStringAsync(http + "api/createlobby/").Result)["lobbyToUse"].ToString();
}

/// <summary>
/// A second player as a plain web socket client: sends the clients' messages and keeps what
/// arrives.
/// </summary>
public class Peer : IDisposable
{
    public readonly string id = Guid.NewGuid().ToString();
    public readonly string name;
    private readonly ClientWebSocket socket = new ClientWebSocket();
    private readonly System.Collections.Generic.List<JObject> inbox = new System.Collections.Generic.List<JObject>();

    public Peer(string url, string name = "Peer")
    {
        this.name = name;
        socket.ConnectAsync(new Uri(url.Replace("http", "ws")), CancellationToken.None).Wait();
        new Thread(Receive) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Joins a lobby (or the table of a started one) and says Hello, as a client does.
    /// </summary>
    public static Peer Lobby(string code, string name = "Peer")
    {
        Peer peer = new Peer(OnlineTest.http + "lobbies/" + code, name);
        peer.Send("Hello");
        return peer;
    }

    /// <summary>
    /// Takes the first message of that type that came (and what came before it); null if none yet.
    /// Step frames in between: RunUntil(() => (msg = peer.Take("X")) != null).
    /// </summary>
    public JObject Take(string type, Func<JObject, bool> where = null)
    {
        lock (inbox)
        {
            int i = inbox.FindIndex(m => (string)m["type"] == type && (where == null || where(m)));
            if (i < 0) return null;
            JObject msg = inbox[i];
            inbox.RemoveRange(0, i + 1);
            return msg;
        }
    }

    private void Receive()
    {
        byte[] buffer = new byte[1 << 16];
        try
        {
            while (true)
            {
                StringBuilder text = new StringBuilder();
                WebSocketReceiveResult r;
                do
                {
                    r = socket.ReceiveAsync(buffer, CancellationToken.None).Result;
                    if (r.MessageType == WebSocketMessageType.Close) return;
                    text.Append(Encoding.UTF8.GetString(buffer, 0, r.Count));
                } while (!r.EndOfMessage);
                lock (inbox) inbox.Add(JObject.Parse(text.ToString()));
            }
        }
        catch (Exception) { }
    }

    public void Send(string type, object data = null)
    {
        string json = JsonConvert.SerializeObject(new { type, data, id, name, login = "" });
        socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
    }

    public bool Closed => socket.State != WebSocketState.Open;

    public void Dispose() => socket.Abort();
}
