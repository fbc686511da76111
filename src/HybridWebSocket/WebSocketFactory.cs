/*
 * Gives one place to create sockets: CreateInstance passes the URL string straight to the
 * WebSocket constructor and returns the new object, with no checks or caching of its own.
 */
using StringWriter = System.IO.StringWriter;
using TextWriter = System.IO.TextWriter;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;
using XmlSerializerNamespaces = System.Xml.Serialization.XmlSerializerNamespaces;
using System.Net.WebSockets;
using UnityEngine;
using AOT;

namespace HybridWebSocket
{
    /// <summary>
    /// A factory class for creating WebSocket instances.
    /// </summary>
    public static class WebSocketFactory
    {
        public static WebSocket CreateInstance(string url)
        {
            return new WebSocket(url);
        }
    }
}
