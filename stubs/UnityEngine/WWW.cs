// Stand-in for the Unity engine: UnityEngine.WWW, a download over HttpClient that a coroutine waits for.
using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IEnumerator, IDisposable
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly Task<byte[]> _download;

        public WWW(string url)
        {
            this.url = url;
            _download = Client.GetByteArrayAsync(url);
        }

        public string url { get; }
        public bool isDone => _download.IsCompleted;
        public string error => _download.IsFaulted ? _download.Exception?.GetBaseException().Message : null;
        public byte[] bytes => _download.Status == TaskStatus.RanToCompletion ? _download.Result : new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        public Texture2D texture
        {
            get
            {
                var result = new Texture2D(2, 2);
                result.LoadImage(bytes);
                return result;
            }
        }

        // A coroutine that yields this waits while MoveNext is true.
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !isDone;
        void IEnumerator.Reset() { }

        public void Dispose() { }
    }
}
