/*
 * Data shapes for socket traffic and lobby state, marked Serializable so that Unity's serializer
 * can convert them. Each message carries a type string from the WSMsgType constants, with Hello as
 * the default, plus the sender's id and name. Lobby and LobbyPlayer describe a room, its settings
 * and its players.
 */
using HybridWebSocket;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class WebsocketMessage<T>
{
    public string type = WSMsgType.Hello;
    public T data;
    public string id = "";
    public string name = "";
    public string login = "";
}

[Serializable]
public class WebsocketMessageTypeContainer
{
    /// <summary>
    /// Has the same type, id and name fields as WebsocketMessage but no data, so a full message
    /// read into it keeps only these header fields.
    /// </summary>
    public string type = WSMsgType.Hello;
    public string id = "";
    public string name = "";
}

public class WSMsgType
{
    public const string MyCards = "MyCards";
    public const string MyCoins = "MyCoins";
    public const string Hello = "Hello";
    public const string DrawHoldPressed = "DrawHoldPressed";
    public const string SelectedCardsChanged = "SelectedCardsChanged";
    public const string LobbyUpdated = "LobbyUpdated";
    public const string ChatMessage = "ChatMessage";
    public const string SetRoundCount = "SetRoundCount";
    public const string Start = "Start";
    public const string GameReady = "GameReady";
    public const string ReadyForNextRound = "ReadyForNextRound";
    public const string Disconnect = "Disconnect";
    public const string LobbyBetChange = "LobbyBetChange";
    public const string LobbyRoundChange = "LobbyRoundChange";
    public const string SetTimer = "SetTimer";
}

[Serializable]
public class PlayerFound
{
    public string lobbyToUse = "";
    public int opponentsInLobby = 1;

    public PlayerFound() { }
    public PlayerFound(string lobbyCode) { lobbyToUse = lobbyCode; }
}

[Serializable]
public class Lobby
{
    public string id = "";
    public string host = "";
    /// <summary>
    /// Starts at 1. StarHandler sets it to 0 and counts it up to its betAmount when betting
    /// automatically.
    /// </summary>
    public int betMultiplier = 1;
    public List<LobbyPlayer> players = new List<LobbyPlayer>();
    public bool isPrivate;
    public bool useTimer;
    public int currentRound;
    public int roundCount;
    public bool inProgress;
    public DateTime lastActivity = DateTime.Now;

    public Lobby() { }
    public Lobby(string id) { this.id = id; }
}

[Serializable]
public class LobbyPlayer
{
    public string name = "";
    public string id = "";
    public bool registered;
    public bool ready;
    public LobbyPlayerColor color = new LobbyPlayerColor();
    public bool inGame;
    public int coins;
    public PlayerNumber playerNumber;

    /// <summary>
    /// Alpha is always 1; only the stored red, green and blue values vary.
    /// </summary>
    public Color GetColor() { return new Color(color.r, color.g, color.b, 1); }
    /// <summary>
    /// Players match by id alone. This is an overload, not an override of object.Equals, so List
    /// lookups such as Contains still compare references. other must not be null.
    /// </summary>
    public bool Equals(LobbyPlayer other) { return id == other.id; }
}

public class LobbyPlayerColor
{
    public float r = 1f, g = 1f, b = 1f;
}
