/*
 * Tells whether a player is local, a bot or remote.
 */
using UnityEngine;
using HybridWebSocket;
using Unity.VisualScripting;
using TMPro;

public enum Player
{
    Player,
    Bot,
    Remote
}
