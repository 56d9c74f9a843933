// Stand-in for the Unity engine: UnityWebRequest doing a real HTTP GET through HttpClient.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;

        /// <summary>
        /// This blocks until the request task ends, so it is never false; Unity's isDone stays
        /// false while the request runs.
        /// </summary>
        public override bool isDone
        {
            get
            {
                if (task.IsCompleted) return true;
                try { task.Wait(); } catch (AggregateException) { }
                return true;
            }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        readonly string url;
        public int timeout;
        public Result result { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url) { this.url = url; }

        public void Dispose() { }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri.Trim()); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { task = Fetch() };
        }

        async Task Fetch()
        {
            // A timeout of 0 gives 100 seconds here, while Unity treats 0 as no timeout.
            using var client = new HttpClient { Timeout = timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromSeconds(100) };
            try
            {
                using var response = await client.GetAsync(url);
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
        }
    }
}
