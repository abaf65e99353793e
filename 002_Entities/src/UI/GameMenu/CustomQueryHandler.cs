/*
 * Talks to a workshop map server over HTTP and keeps downloaded maps in a local cache under the
 * persistent data folder. Each public entry point first runs GetAccessToken as a coroutine on the
 * caller. It then chains a second coroutine that sends the token in a "JWT" Authorization header.
 * Listing turns the server's JSON page into MapItem objects. Subscribing compares the cached
 * version.txt with the server's version, downloads and unzips the map only when they differ, and
 * then reads map.json from the cache. Both coroutines run on the caller, so disabling or
 * destroying it stops them and the callbacks never run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Assemblies.Common;
using MapEditor.Publishing;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

namespace UI.GameMenu
{
    public class CustomQueryHandler : IWorkshopQueryHandler
    {
        /// <summary>
        /// Each endpoint URL is rebuilt from the publisher's base URL on every access rather than
        /// stored once.
        /// </summary>
        private static string ServerBaseUrl => CustomMapPublisher.ServerBaseUrl;
        private static string AuthUrl => ServerBaseUrl + "/auth";
        private static string QueryUrl => ServerBaseUrl + "/api/v1/list";
        private static string VersionUrl => ServerBaseUrl + "/api/v1/version";
        private static string VersionCheckUrl => ServerBaseUrl + "/api/v1/has";
        private static string DownloadUrl => ServerBaseUrl + "/api/v1/get";

        /// <summary>
        /// Relative cache folder that GetItemPath joins to Application.persistentDataPath; each map
        /// gets its own subfolder named by its identifier.
        /// </summary>
        private static readonly string OfflinePath = "Workshop" + Path.DirectorySeparatorChar;
        /// <summary>
        /// Stores the version number of the cached copy; DownloadItem writes it after unzipping and
        /// GetVersion reads it back.
        /// </summary>
        private static readonly string VersionFileName = "version.txt";

        public void QueryItems(MonoBehaviour caller, uint page, Action<bool, string, List<MapItem>> resultAction)
        {
            List<MapItem> result = new List<MapItem>();

            caller.StartCoroutine(GetAccessToken(token =>
            {
                // A null or empty token means the auth request failed or the reply had no
                // access_token; the callback still gets an empty list rather than null.
                if (string.IsNullOrEmpty(token))
                {
                    resultAction(false, "Access denied", result);
                    return;
                }

                caller.StartCoroutine(QueryItems(token, page, resultAction));
            }));
        }

        public void SubscribeToItem(MonoBehaviour caller, string identifier, Action<CustomMapData> successAction)
        {
            caller.StartCoroutine(GetAccessToken(token =>
            {
                // Without a token the callback receives null, the same value it gets when no
                // cached map exists.
                if (string.IsNullOrEmpty(token))
                {
                    successAction(null);
                    return;
                }

                caller.StartCoroutine(GetItem(token, identifier, successAction));
            }));
        }

        private IEnumerator GetItem(string token, string identifier, Action<CustomMapData> action)
        {
            var requireDownload = true;
            // This is -1 when nothing is cached or when GetItemPath rejects the identifier.
            var version = GetVersion(identifier);

            yield return ItemVersion(token, identifier, itemVersion =>
            {
                // Example: cached 3 and server 4 download version 4, while cached 4 and server 4
                // skip the download. A failed or unparsable server reply gives -1 or 0, which is
                // not positive, so nothing is downloaded.
                requireDownload = itemVersion > 0 && !(version == itemVersion);
                version = itemVersion;
            });

            if (requireDownload && version > 0)
            {
                yield return DownloadItem(token, identifier, version);
            }

            // Runs on every path, so a failed lookup or download still returns whatever copy is
            // cached, or null if there is none.
            action(GetOfflineData(identifier));
        }

        private IEnumerator DownloadItem(string token, string identifier, int version)
        {
            var url = $"{DownloadUrl}/{identifier}";
            var request = UnityWebRequest.Get(url);

            request.SetRequestHeader("Authorization", "JWT " + token);
            yield return request.SendWebRequest();

            var path = GetItemPath(identifier);

            // GetItemPath returns null for identifiers that resolve outside the cache folder, and
            // such items are never written. Failed or empty responses are not written either.
            if (path != null && !request.isNetworkError && !request.isHttpError && 0 < request.downloadedBytes)
            {
                ZipUtils.DecompressToDirectory(request.downloadHandler.data, path);

                // Written only after unzipping. If unzipping throws, the marker keeps its old
                // value and the next subscribe downloads again. The number is written as plain
                // decimal text, e.g. "4".
                File.WriteAllText(path.AddPath(VersionFileName), version + string.Empty);
            }
        }

        private IEnumerator ItemVersion(string token, string identifier, Action<int> resultAction)
        {
            var url = $"{VersionUrl}/{identifier}";
            var request = UnityWebRequest.Get(url);

            request.SetRequestHeader("Authorization", "JWT " + token);
            yield return request.SendWebRequest();

            var version = -1;

            if (!request.isNetworkError && !request.isHttpError && 0 < request.downloadedBytes)
            {
                // Strips newlines and double quotes, so a body such as "5" with a trailing newline
                // parses to 5. If parsing fails, TryParse sets version to 0, which GetItem treats
                // like a failure.
                int.TryParse(request.downloadHandler.text.Replace("\n", string.Empty)
                        .Replace("\"", string.Empty),
                    out version);
            }

            // Always invoked: the value is -1 after a network or HTTP error or an empty body.
            resultAction(version);
        }

        /// <summary>
        /// Reports true when the request itself fails; otherwise it reports true only if the
        /// server's reply has a non-empty identifier.
        /// </summary>
        private IEnumerator ValidateItemVersion(string token, string identifier, int version, Action<bool> resultAction)
        {
            var url = $"{VersionCheckUrl}/{identifier}/{version}";
            var request = UnityWebRequest.Get(url);

            request.SetRequestHeader("Authorization", "JWT " + token);
            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                resultAction(true);
                yield break;
            }

            var result = JsonUtility.FromJson<UploadResultData>(request.downloadHandler.text);

            resultAction(!string.IsNullOrEmpty(result.identifier));
        }

        private IEnumerator QueryItems(string token, uint page, Action<bool, string, List<MapItem>> resultAction)
        {
            var result = new List<MapItem>();
            // There is only one tag, so tags is just "map"; page 2 produces the query
            // "?page=2&tags=map".
            var tags = string.Join(",", new[] {"map"});

            var url = $"{QueryUrl}/?page={page}&tags={tags}";
            var request = UnityWebRequest.Get(url);

            request.SetRequestHeader("Authorization", "JWT " + token);
            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                resultAction(false, "Failed to query for items", result);
            }
            else
            {
                var data = JsonUtility.FromJson<ListData>(request.downloadHandler.text);

                foreach (var item in data.items)
                {
                    // The server's PreviewUrl is appended to the base URL rather than used as a
                    // full address.
                    var mapItem = new MapItem
                    {
                        CustomIdentifier = item.Identifier,
                        Title = item.Title,
                        Description = item.Description,
                        PreviewUrl = ServerBaseUrl + item.PreviewUrl,
                        Version = item.Version
                    };

                    // Meta is a JSON string nested inside the item and is parsed on its own. If
                    // parsing yields null, player count, map type and locked slot keep their
                    // default values.
                    var metadata = JsonUtility.FromJson<PublishedMetadata>(item.Meta);

                    if (metadata != null)
                    {
                        mapItem.NumberOfPlayers = metadata.NumberOfPlayers;
                        mapItem.MapType = metadata.MapType;
                        mapItem.LockedActivePlayerSlotIndex = metadata.LockedActivePlayerSlotIndex;
                    }

                    result.Add(mapItem);
                }

                resultAction(true, "Success!", result);
            }
        }

        private static IEnumerator GetAccessToken(Action<string> finishedAction)
        {
            // Posts a JSON body with username and password fields to the auth endpoint. It passes
            // access_token from the reply to the callback, or null on a network or HTTP error.
            var request = new UnityWebRequest(AuthUrl, "POST");
            var stringData = JsonUtility.ToJson(new AuthData
            {
                username = "<WORKSHOP_USERNAME>",
                password = "<WORKSHOP_PASSWORD>"
            });

            var bodyRaw = Encoding.UTF8.GetBytes(stringData);

            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            // A UnityWebRequest built with the constructor has no download handler, and the token
            // is read from this buffer.
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (!request.isNetworkError && !request.isHttpError)
            {
                var json = Encoding.UTF8.GetString(request.downloadHandler.data);
                var token = JsonUtility.FromJson<AccessTokenData>(json);

                finishedAction(token.access_token);
            }
            else
            {
                finishedAction(null);
            }
        }

        private static string GetItemPath(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            var basePath = Application.persistentDataPath.AddPath(OfflinePath);
            var path = basePath.AddPath(identifier);
            // The base is normalised to end in exactly one separator. Otherwise a sibling such as
            // ".../Workshop2/x", reached through "../Workshop2/x", would pass the prefix test
            // against ".../Workshop".
            var fullBase = Path.GetFullPath(basePath)
                               .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                           + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);

            // The result must lie strictly inside the cache folder. "abc" passes. ".." resolves to
            // the persistent data folder and "." to the cache folder itself, so both give null.
            return fullPath.Length > fullBase.Length && fullPath.StartsWith(fullBase, StringComparison.Ordinal)
                ? path
                : null;
        }

        private int GetVersion(string publishedIdentifier)
        {
            var version = -1;
            var itemPath = GetItemPath(publishedIdentifier);

            if (itemPath == null)
            {
                return version;
            }

            var file = new FileInfo(itemPath.AddPath(VersionFileName));

            if (!file.Exists)
            {
                return version;
            }

            // A version.txt whose text does not parse yields 0, not -1.
            int.TryParse(File.ReadAllText(file.FullName), out version);

            return version;
        }

        private CustomMapData GetOfflineData(string publishedIdentifier)
        {
            var itemPath = GetItemPath(publishedIdentifier);

            if (itemPath == null)
            {
                return null;
            }

            // map.json in the item folder holds the whole CustomMapData; if the file is missing
            // the result is null.
            var file = new FileInfo(itemPath.AddPath("map.json"));

            return file.Exists
                ? JsonUtility.FromJson<CustomMapData>(File.ReadAllText(file.FullName))
                : null;
        }
    }

    /// <summary>
    /// Shape of the list endpoint's JSON. JsonUtility matches these field names to the reply's
    /// keys, so renaming a field stops it from being filled.
    /// </summary>
    [Serializable]
    public class ListData
    {
        [SerializeField] public List<ListDataItem> items = new List<ListDataItem>();
    }

    /// <summary>
    /// One entry of the list reply. QueryItems copies its fields into a MapItem and parses Meta as
    /// PublishedMetadata.
    /// </summary>
    [Serializable]
    public class ListDataItem
    {
        [SerializeField] public string Identifier;

        [SerializeField] public string Title;

        [SerializeField] public string Description;

        [SerializeField] public string Meta;

        [SerializeField] public string PreviewUrl;

        [SerializeField] public int Version;
    }
}
