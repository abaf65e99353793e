// Stand-in for the Unity engine: UnityEngine.Networking.UnityWebRequest over System.Net.Http.HttpClient.
// SendWebRequest sends the request and returns once the response (or the failure) has been recorded, as
// if the frame lasted until then: runs repeat exactly, and a coroutine that yields the operation goes on
// in the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        internal void MarkDone()
        {
            progress = 1f;
            isDone = true;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _responseHeaders;
        private CancellationTokenSource _cancel;
        private UnityWebRequestAsyncOperation _operation;
        private volatile bool _done;
        private volatile bool _abortRequested;

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(Uri uri) : this(uri?.ToString())
        {
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri
        {
            get => new Uri(url);
            set => url = value?.ToString();
        }

        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// Never consulted in this stub, so certificate checks are left to HttpClient; the engine
        /// calls the handler's ValidateCertificate for HTTPS connections.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        /// <summary>
        /// Never read in this stub, so redirects follow HttpClient's own limit; the engine stops
        /// following redirects after this many.
        /// </summary>
        public int redirectLimit { get; set; } = 32;

        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }
        public bool isDone => _done;
        public bool isModifiable => _operation == null;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Jumps straight from -1 or 0 to 1 in this stub; the engine reports fractions as bytes
        /// arrive. Because sending blocks until done, callers here only ever see -1 or 1.
        /// </summary>
        public float downloadProgress => _done ? 1f : _operation == null ? -1f : 0f;
        public float uploadProgress => _done ? 1f : _operation == null ? -1f : 0f;

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Get(Uri uri) => Get(uri.ToString());

        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));

        public static UnityWebRequest Put(string uri, string bodyData) =>
            Put(uri, Encoding.UTF8.GetBytes(bodyData ?? string.Empty));

        /// <summary>Posts the string as form data (application/x-www-form-urlencoded), as the engine does.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(postData))
            {
                var escaped = Uri.EscapeDataString(postData);
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(escaped)) { contentType = "application/x-www-form-urlencoded" };
            }

            return request;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                var data = formData.data;
                if (data.Length > 0)
                {
                    request.uploadHandler = new UploadHandlerRaw(data);
                }

                foreach (var header in formData.headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }

            return request;
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) =>
            Post(uri, multipartFormSections, GenerateBoundary());

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            var body = SerializeFormSections(multipartFormSections, boundary);
            request.uploadHandler = new UploadHandlerRaw(body)
            {
                contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary)
            };
            return request;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            var body = SerializeSimpleForm(formFields);
            if (body.Length > 0)
            {
                request.uploadHandler = new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" };
            }

            return request;
        }

        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");

        public static string UnEscapeURL(string s) => s == null ? null : Uri.UnescapeDataString(s.Replace("+", " "));

        public static byte[] SerializeSimpleForm(Dictionary<string, string> formFields)
        {
            if (formFields == null)
            {
                return new byte[0];
            }

            var text = string.Join("&", formFields.Select(f => EscapeURL(f.Key) + "=" + EscapeURL(f.Value)));
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>The multipart/form-data body of the sections, separated by the boundary.</summary>
        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            var body = new List<byte>();
            var boundaryText = Encoding.UTF8.GetString(boundary);
            foreach (var section in multipartFormSections ?? new List<IMultipartFormSection>())
            {
                var header = new StringBuilder();
                header.Append("--").Append(boundaryText).Append("\r\n");
                header.Append("Content-Disposition: form-data");
                if (!string.IsNullOrEmpty(section.sectionName))
                {
                    header.Append("; name=\"").Append(section.sectionName).Append('"');
                }

                if (!string.IsNullOrEmpty(section.fileName))
                {
                    header.Append("; filename=\"").Append(section.fileName).Append('"');
                }

                header.Append("\r\n");
                if (!string.IsNullOrEmpty(section.contentType))
                {
                    header.Append("Content-Type: ").Append(section.contentType).Append("\r\n");
                }

                header.Append("\r\n");
                body.AddRange(Encoding.UTF8.GetBytes(header.ToString()));
                body.AddRange(section.sectionData ?? new byte[0]);
                body.AddRange(Encoding.UTF8.GetBytes("\r\n"));
            }

            body.AddRange(Encoding.UTF8.GetBytes("--" + boundaryText + "--\r\n"));
            return body.ToArray();
        }

        public static byte[] GenerateBoundary()
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var random = new System.Random();
            var result = new byte[40];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = (byte)chars[random.Next(chars.Length)];
            }

            return result;
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            }

            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            }

            // Any non-empty name is stored in this stub; the engine also throws for names with
            // illegal characters or names it does not let scripts override.
            _requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) => _requestHeaders.TryGetValue(name, out var value) ? value : null;

        public string GetResponseHeader(string name) =>
            _responseHeaders != null && _responseHeaders.TryGetValue(name, out var value) ? value : null;

        public Dictionary<string, string> GetResponseHeaders() =>
            _responseHeaders != null ? new Dictionary<string, string>(_responseHeaders) : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            }

            _operation = new UnityWebRequestAsyncOperation { webRequest = this };
            _cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            HttpRequestMessage message;
            try
            {
                message = BuildMessage();
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, e.Message);
                return _operation;
            }

            var token = _cancel.Token;
            Task.Run(() => Run(message, token)).GetAwaiter().GetResult();
            return _operation;
        }

        [Obsolete("Use SendWebRequest.")]
        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        public void Abort()
        {
            if (_operation != null && !_done)
            {
                _abortRequested = true;
                _cancel?.Cancel();
            }
        }

        private HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? kHttpVerbGET : method), url);
            if (uploadHandler != null)
            {
                var data = uploadHandler.data ?? new byte[0];
                var content = new ByteArrayContent(data);
                var contentType = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                message.Content = content;
            }

            foreach (var header in _requestHeaders)
            {
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    if (message.Content == null)
                    {
                        // A content type without a body has nowhere to go; an empty body carries it.
                        message.Content = new ByteArrayContent(new byte[0]);
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", header.Value);
                    }

                    continue;
                }

                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                {
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            if (!useHttpContinue)
            {
                message.Headers.ExpectContinue = false;
            }

            return message;
        }

        private async Task Run(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                uploadedBytes = (ulong)(uploadHandler?.data?.Length ?? 0);
                using var response = await Client.SendAsync(message, HttpCompletionOption.ResponseContentRead, token).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var header in response.Headers.Concat(response.Content.Headers))
                {
                    headers[header.Key] = string.Join(", ", header.Value);
                }

                _responseHeaders = headers;
                responseCode = (long)response.StatusCode;
                downloadedBytes = (ulong)body.Length;
                downloadHandler?.ReceiveAll(body, headers.TryGetValue("Content-Type", out var type) ? type : null);
                if (responseCode >= 400)
                {
                    Finish(Result.ProtocolError, "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase);
                }
                else
                {
                    Finish(Result.Success, null);
                }
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, _abortRequested ? "Request aborted" : "Request timeout");
            }
            catch (HttpRequestException e)
            {
                Finish(Result.ConnectionError, e.InnerException?.Message ?? e.Message);
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, e.Message);
            }
            finally
            {
                message.Dispose();
            }
        }

        private void Finish(Result outcome, string message)
        {
            error = message;
            result = outcome;
            _done = true;
            _operation.MarkDone();
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }

            if (disposeUploadHandlerOnDispose)
            {
                uploadHandler?.Dispose();
            }

            if (disposeCertificateHandlerOnDispose)
            {
                certificateHandler?.Dispose();
            }
        }
    }

    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => true;

        public void Dispose()
        {
        }
    }

    public class DownloadHandler : IDisposable
    {
        private byte[] _data;

        public bool isDone { get; private set; }
        public byte[] data => GetData();
        public string text => GetText();
        public string error { get; protected set; }

        /// <summary>
        /// The base handler hands back the stored body in this stub; in the engine the base
        /// implementation returns null, and only handlers such as the buffer one keep the data.
        /// </summary>
        protected virtual byte[] GetData() => _data;

        protected virtual string GetText()
        {
            var bytes = GetData();
            return bytes != null ? Encoding.UTF8.GetString(bytes) : null;
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;

        protected virtual void CompleteContent()
        {
        }

        internal virtual void ReceiveAll(byte[] body, string contentType)
        {
            _data = body;
            // Called once with the whole body, and its result is ignored in this stub; the engine
            // calls ReceiveData chunk by chunk as data arrives and aborts the request when it
            // returns false.
            ReceiveData(body, body.Length);
            CompleteContent();
            isDone = true;
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www?.downloadHandler?.text;
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;

        public DownloadHandlerFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Never read in this stub, where the file is written only after the whole body has
        /// arrived; the engine writes to the file as data streams in.
        /// </summary>
        public bool removeFileOnAbort { get; set; }

        internal override void ReceiveAll(byte[] body, string contentType)
        {
            System.IO.File.WriteAllBytes(_path, body);
            base.ReceiveAll(body, contentType);
        }

        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported");
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture()
        {
        }

        /// <summary>
        /// The readable flag is ignored in this stub; in the engine it decides whether the
        /// texture's pixels stay readable from scripts.
        /// </summary>
        public DownloadHandlerTexture(bool readable)
        {
        }

        public Texture2D texture
        {
            get
            {
                // A fresh texture is built on every read in this stub; the engine returns the same
                // texture each time.
                var result = new Texture2D(2, 2);
                result.LoadImage(data);
                return result;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www?.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// Fixed at 0 in this stub; the engine reports how much of the body has been sent.
        /// </summary>
        public float progress => 0f;

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data != null ? (byte[])data.Clone() : new byte[0];
        }
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        private readonly string _name;
        private readonly byte[] _data;
        private readonly string _contentType;

        public MultipartFormDataSection(string name, byte[] data, string contentType)
        {
            if (data == null || data.Length < 1)
            {
                throw new ArgumentException("Cannot create a multipart form data section without providing any data.", nameof(data));
            }

            _name = name;
            _data = data;
            _contentType = contentType;
        }

        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null)
        {
        }

        public MultipartFormDataSection(byte[] data) : this(null, data)
        {
        }

        public MultipartFormDataSection(string name, string data, Encoding encoding, string contentType)
            : this(name, (encoding ?? Encoding.UTF8).GetBytes(data ?? string.Empty),
                (contentType ?? "text/plain") + "; charset=" + (encoding ?? Encoding.UTF8).WebName)
        {
        }

        public MultipartFormDataSection(string name, string data, string contentType) : this(name, data, Encoding.UTF8, contentType)
        {
        }

        public MultipartFormDataSection(string name, string data) : this(name, data, "text/plain")
        {
        }

        public MultipartFormDataSection(string data) : this(null, data)
        {
        }

        public string sectionName => _name;
        public byte[] sectionData => _data;
        public string fileName => null;
        public string contentType => _contentType;
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        private readonly string _name;
        private readonly byte[] _data;
        private readonly string _fileName;
        private readonly string _contentType;

        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            if (data == null || data.Length < 1)
            {
                throw new ArgumentException("Cannot create a multipart form file section without providing any data.", nameof(data));
            }

            _name = name;
            _data = data;
            _fileName = string.IsNullOrEmpty(fileName) ? "file.dat" : fileName;
            _contentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
        }

        public MultipartFormFileSection(string name, byte[] data) : this(name, data, null, null)
        {
        }

        public MultipartFormFileSection(byte[] data) : this(null, data)
        {
        }

        public MultipartFormFileSection(string fileName, byte[] data, string contentType) : this(null, data, fileName, contentType)
        {
        }

        public MultipartFormFileSection(string name, string data, Encoding dataEncoding, string fileName)
            : this(name, (dataEncoding ?? Encoding.UTF8).GetBytes(data ?? string.Empty), fileName,
                "text/plain; charset=" + (dataEncoding ?? Encoding.UTF8).WebName)
        {
        }

        public string sectionName => _name;
        public byte[] sectionData => _data;
        public string fileName => _fileName;
        public string contentType => _contentType;
    }
}
