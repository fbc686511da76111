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

    /// <summary>
    /// A client socket that hands the work on to System.Net.WebSockets.ClientWebSocket. The events
    /// come from a thread pool thread, so handlers only queue what they get.
    /// </summary>
    public class WebSocket
    {
        public event WebSocketOpenEventHandler OnOpen;
        public event WebSocketMessageEventHandler OnMessage;
        public event WebSocketErrorEventHandler OnError;
        public event WebSocketCloseEventHandler OnClose;

        private System.Uri uri;
        private System.Net.WebSockets.ClientWebSocket socket = new System.Net.WebSockets.ClientWebSocket();
        private System.Threading.Tasks.Task connecting;
        private object sendLock = new object();

        public WebSocket(string url)
        {
            uri = new System.Uri(url);
        }

        /// <summary>
        /// Starts connecting and returns at once; OnOpen, or OnError and OnClose, follow.
        /// </summary>
        public void Connect()
        {
            connecting = socket.ConnectAsync(uri, System.Threading.CancellationToken.None);
            System.Threading.Tasks.Task.Run(Receive);
        }

        /// <summary>
        /// Reports the opening, every whole message and the close. A failure is reported as an
        /// error followed by an Abnormal close.
        /// </summary>
        private async System.Threading.Tasks.Task Receive()
        {
            byte[] buffer = new byte[8192];
            System.IO.MemoryStream message = new System.IO.MemoryStream();
            WebSocketCloseCode code = WebSocketCloseCode.Abnormal;
            try
            {
                await connecting;
                OnOpen?.Invoke();
                System.Net.WebSockets.WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(new System.ArraySegment<byte>(buffer), System.Threading.CancellationToken.None);
                    message.Write(buffer, 0, result.Count);
                    // Frames are gathered until the end of their message.
                    if (result.EndOfMessage && result.MessageType != System.Net.WebSockets.WebSocketMessageType.Close)
                    {
                        OnMessage?.Invoke(message.ToArray());
                        message.SetLength(0);
                    }
                } while (result.MessageType != System.Net.WebSockets.WebSocketMessageType.Close);
                // A close begun by the server is answered; one that answers Close() needs nothing.
                if (socket.State == System.Net.WebSockets.WebSocketState.CloseReceived)
                {
                    await socket.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "", System.Threading.CancellationToken.None);
                }
                code = (WebSocketCloseCode)result.CloseStatus;
            }
            catch (System.Exception e)
            {
                OnError?.Invoke(e.Message);
            }
            OnClose?.Invoke(code);
        }

        public WebSocketState GetState()
        {
            switch (socket.State)
            {
                case System.Net.WebSockets.WebSocketState.None:
                case System.Net.WebSockets.WebSocketState.Connecting:
                    return WebSocketState.Connecting;
                case System.Net.WebSockets.WebSocketState.Open:
                    return WebSocketState.Open;
                case System.Net.WebSockets.WebSocketState.CloseSent:
                case System.Net.WebSockets.WebSocketState.CloseReceived:
                    return WebSocketState.Closing;
                default:
                    return WebSocketState.Closed;
            }
        }

        /// <summary>
        /// Sends one text message and returns once it went out. Sends are serialized, so two
        /// threads can't interleave their frames; a failed send is reported through OnError.
        /// </summary>
        public void SendString(string str)
        {
            lock (sendLock)
            {
                try
                {
                    socket.SendAsync(new System.ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(str)), System.Net.WebSockets.WebSocketMessageType.Text, true, System.Threading.CancellationToken.None).GetAwaiter().GetResult();
                }
                catch (System.Exception e)
                {
                    OnError?.Invoke(e.Message);
                }
            }
        }

        /// <summary>
        /// Sends a normal close once connecting is over; OnClose follows when the server answers.
        /// A socket that never opened, or is already closed, has nothing to close.
        /// </summary>
        public void Close()
        {
            connecting.ContinueWith(t =>
            {
                lock (sendLock)
                {
                    socket.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "", System.Threading.CancellationToken.None).Wait();
                }
            });
        }
    }
}
