// Stand-in for the Unity engine: UnityEngine.Networking's UnityWebRequest, handing the request on
// to HttpClient.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        private static readonly HttpClient client = new HttpClient();
        private readonly string url;

        public Result result { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        private UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        /// <summary>
        /// Starts the request; the operation is done once it has ended either way.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest() =>
            new UnityWebRequestAsyncOperation { task = Send() };

        private async Task Send()
        {
            try
            {
                using HttpResponseMessage response = await client.GetAsync(url);
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode) result = Result.Success;
                else result = Result.ProtocolError;
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
        }

        /// <summary>
        /// Does nothing here, while Unity's Dispose frees the request's native resources and
        /// handlers.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
