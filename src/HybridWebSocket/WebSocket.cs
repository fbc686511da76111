using System.Net.WebSockets;
using UnityEngine;
using Unity;
using UnityEngine.Networking;
using Unity.VisualScripting;
using static UnityEngine.GraphicsBuffer;

namespace HybridWebSocket
{
    /// <summary>
    /// Different WebSocket states
    /// </summary>
    public enum WebSocketState
    {
        /// <summary>
        /// The explicit values 0 to 3 pin the order, so casting from an integer state keeps the
        /// mapping.
        /// </summary>
        Connecting = 0,
        Open = 1,
        Closing = 2,
        Closed = 3
    }

    public delegate void WebSocketOpenEventHandler();
    /// <summary>
    /// Messages arrive as raw bytes; text payloads must be decoded by the handler.
    /// </summary>
    public delegate void WebSocketMessageEventHandler(byte[] data);
    public delegate void WebSocketErrorEventHandler(string errorMsg);
    /// <summary>
    /// Receives the close reason as a WebSocketCloseCode rather than a raw number.
    /// </summary>
    public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);
}
