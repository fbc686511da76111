/*
 * Lists the states a menu controller can be in, from choosing a game mode through single-player,
 * lobby search, join and create, to settings and an error state.
 */
using UnityEngine;
using TMPro;
using Unity.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Networking;
using HybridWebSocket;
using LitJson;
using Unity.VisualScripting;

public enum MenuControllerState
{
    /// <summary>
    /// None is the first member, so it is the default value of an unset field.
    /// </summary>
    None,
    GameModeSelect,
    WaitForFadeThenTransition,
    StartSinglePlayer,
    JoinCreateLobby,
    JoinOptions,
    SearchOpponent,
    PrivateLobbyJoin,
    PrivateLobbyCreate,
    Lobby,
    JoiningLobby,
    StartMultiPlayer,
    Settings,
    GameModeSelectError,
}
