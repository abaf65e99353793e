// Stand-in for the Unity engine: UnityEngine.WWW (a download, or an upload of a form or bytes, over
// UnityWebRequest) that a coroutine waits for, and WWWForm, which builds real form bodies.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest _request;

        public WWW(string url)
        {
            _request = UnityWebRequest.Get(url);
            _request.SendWebRequest();
        }

        public WWW(string url, WWWForm form)
        {
            _request = UnityWebRequest.Post(url, form);
            _request.SendWebRequest();
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var method = postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST;
            _request = new UnityWebRequest(url, method, new DownloadHandlerBuffer(), postData != null ? new UploadHandlerRaw(postData) : null);
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    _request.SetRequestHeader(header.Key, header.Value);
                }
            }

            _request.SendWebRequest();
        }

        public string url => _request.url;
        public bool isDone => _request.isDone;
        public override bool keepWaiting => !_request.isDone;
        /// <summary>
        /// Both progress values here jump from 0 straight to 1 at completion, unlike Unity, which
        /// reports the fraction transferred so far.
        /// </summary>
        public float progress => _request.isDone ? 1f : 0f;
        public float uploadProgress => _request.isDone ? 1f : 0f;
        public int bytesDownloaded => (int)_request.downloadedBytes;

        public string error
        {
            get
            {
                if (!_request.isDone)
                {
                    return null;
                }

                return _request.isNetworkError || _request.isHttpError ? _request.error : null;
            }
        }

        public byte[] bytes => _request.isDone && _request.downloadHandler?.data != null ? _request.downloadHandler.data : new byte[0];
        /// <summary>
        /// This stub always decodes as UTF-8, while Unity takes the charset from the response's
        /// Content-Type when one is given.
        /// </summary>
        public string text => _request.isDone ? Encoding.UTF8.GetString(bytes) : string.Empty;

        public Dictionary<string, string> responseHeaders => _request.GetResponseHeaders() ?? new Dictionary<string, string>();

        public Texture2D texture
        {
            get
            {
                var result = new Texture2D(2, 2);
                result.LoadImage(bytes);
                return result;
            }
        }

        /// <summary>
        /// This returns the same readable texture as texture, unlike Unity, which marks this one
        /// non-readable.
        /// </summary>
        public Texture2D textureNonReadable => texture;

        public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);

        public static string EscapeURL(string s) => UnityWebRequest.EscapeURL(s);

        public static string UnEscapeURL(string s) => UnityWebRequest.UnEscapeURL(s);

        public void Dispose() => _request.Dispose();
    }

    /// <summary>A form: application/x-www-form-urlencoded, or multipart/form-data once it holds binary data.</summary>
    public class WWWForm
    {
        private readonly List<string> _names = new List<string>();
        private readonly List<byte[]> _values = new List<byte[]>();
        private readonly List<string> _fileNames = new List<string>();
        private readonly List<string> _types = new List<string>();
        private readonly byte[] _boundary = UnityWebRequest.GenerateBoundary();
        private bool _containsFiles;

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);

        public void AddField(string fieldName, string value, Encoding e)
        {
            _names.Add(fieldName);
            // A null encoding or value is tolerated here; Unity calls e.GetBytes(value) directly,
            // so either null throws.
            _values.Add((e ?? Encoding.UTF8).GetBytes(value ?? string.Empty));
            _fileNames.Add(null);
            _types.Add("text/plain; charset=\"" + (e ?? Encoding.UTF8).WebName + "\"");
        }

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);

        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            _containsFiles = true;
            var isPng = contents != null && contents.Length > 8 && contents[0] == 0x89 && contents[1] == 0x50 && contents[2] == 0x4E && contents[3] == 0x47;
            _names.Add(fieldName);
            // A null contents becomes an empty entry here, while Unity reads contents.Length first
            // and throws.
            _values.Add(contents ?? new byte[0]);
            _fileNames.Add(fileName ?? fieldName + (isPng ? ".png" : ".dat"));
            _types.Add(mimeType ?? (isPng ? "image/png" : "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var result = new Dictionary<string, string>();
                result["Content-Type"] = _containsFiles
                    ? "multipart/form-data; boundary=\"" + Encoding.UTF8.GetString(_boundary) + "\""
                    : "application/x-www-form-urlencoded";
                return result;
            }
        }

        public byte[] data
        {
            get
            {
                if (!_containsFiles)
                {
                    var pairs = new List<string>();
                    for (var i = 0; i < _names.Count; i++)
                    {
                        pairs.Add(UnityWebRequest.EscapeURL(_names[i]) + "=" + UnityWebRequest.EscapeURL(Encoding.UTF8.GetString(_values[i])));
                    }

                    return Encoding.UTF8.GetBytes(string.Join("&", pairs));
                }

                var sections = new List<IMultipartFormSection>();
                for (var i = 0; i < _names.Count; i++)
                {
                    sections.Add(new FormSection(_names[i], _values[i], _fileNames[i], _types[i]));
                }

                return UnityWebRequest.SerializeFormSections(sections, _boundary);
            }
        }

        private sealed class FormSection : IMultipartFormSection
        {
            public FormSection(string name, byte[] data, string fileName, string contentType)
            {
                sectionName = name;
                sectionData = data;
                this.fileName = fileName;
                this.contentType = contentType;
            }

            public string sectionName { get; }
            public byte[] sectionData { get; }
            public string fileName { get; }
            public string contentType { get; }
        }
    }
}
