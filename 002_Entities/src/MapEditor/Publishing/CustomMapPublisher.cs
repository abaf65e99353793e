/*
 * Publishes a map to a web service as Unity coroutines that run on the caller's MonoBehaviour. The
 * flow has three steps: get an access token by posting JSON credentials, create a new item when
 * the metadata has no usable identifier, then upload the zipped content folder with an optional
 * preview image. Progress and the final result go out through three callbacks, which SetupCallback
 * must install before CreateOrUpdateMap runs. The failure paths shown report 100 and false. The
 * request in flight is kept in a field, so Update can report progress while it is set; the
 * serializable classes at the end are the JSON shapes that JsonUtility reads and writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

namespace MapEditor.Publishing
{
	public class CustomMapPublisher : IMapPublisher
	{
		/// <summary>
		/// Mutable and static, and the three endpoint properties below rebuild their URLs on each
		/// access, so a change here redirects every later request.
		/// </summary>
		public static string ServerBaseUrl = "https://workshop.example";
		private static string AuthUrl => ServerBaseUrl + "/auth";
		private static string CreateUrl => ServerBaseUrl + "/api/v1/create";
		private static string UpdateUrl => ServerBaseUrl + "/api/v1/update";


		private Action<bool> _publishingFinishedAction;
		private Action<string, float> _progressUpdateAction;
		private Action _updateSerializedDataAction;
		/// <summary>
		/// Holds the create or upload request while it is in flight and goes back to null after
		/// each one; Update treats null as idle, and the auth request is never stored here.
		/// </summary>
		private UnityWebRequest _uploadRequest;

		/// <summary>
		/// Must run before CreateOrUpdateMap, because CreateOrUpdateMap invokes these delegates
		/// directly and a null delegate would throw on its first progress report.
		/// </summary>
		public void SetupCallback(Action updateSerializedDataAction, Action<string, float> progressCallback,
			Action<bool> doneCallback)
		{
			_progressUpdateAction = progressCallback;
			_publishingFinishedAction = doneCallback;
			_updateSerializedDataAction = updateSerializedDataAction;
		}

		public void CreateOrUpdateMap(MonoBehaviour caller, PublishedMetadata meta, string contentFolderPath,
			string previewImagePath, IList<string> tags)
		{
			_progressUpdateAction("Authenticating...", 0);
			caller.StartCoroutine(GetAccessToken(token =>
			{
				// A null or empty token is how GetAccessToken reports a network error, an HTTP
				// error or a response with no access_token.
				if (string.IsNullOrEmpty(token))
				{
					_progressUpdateAction("Access denied", 100);
					_publishingFinishedAction(false);
					return;
				}

				// Identifiers shorter than 5 characters count as absent; for example, "abc" leads
				// to creating a new item instead of updating.
				if (string.IsNullOrEmpty(meta.CustomIdentifier) || meta.CustomIdentifier.Length < 5)
				{
					caller.StartCoroutine(CreateItem(token, meta, tags, () =>
					{
						// CreateItem sets the identifier only on success and has already reported
						// false on failure, so the upload is skipped here and the done callback is
						// not invoked a second time.
						if (!string.IsNullOrEmpty(meta.CustomIdentifier))
						{
							caller.StartCoroutine(UploadData(token, meta, contentFolderPath, previewImagePath, tags));
						}
					}));
				}
				else
				{
					caller.StartCoroutine(UploadData(token, meta, contentFolderPath, previewImagePath, tags));
				}
			}));
		}

		private IEnumerator CreateItem(string accessToken, PublishedMetadata meta, IList<string> tags, Action doneCallback)
		{
			// Tags are sent as one comma-joined field, for example ["map","skirmish"] becomes
			// "map,skirmish"; the meta JSON is taken before any identifier has been assigned.
			List<IMultipartFormSection> formData = new()
			{
				new MultipartFormDataSection("title", meta.Name),
				new MultipartFormDataSection("description", meta.Description),
				new MultipartFormDataSection("meta", JsonUtility.ToJson(meta)),
				new MultipartFormDataSection("tags", string.Join(",", tags.ToArray()))
			};

			_uploadRequest = UnityWebRequest.Post(CreateUrl, formData);
			_uploadRequest.SetRequestHeader("Authorization", "JWT " + accessToken);
			yield return _uploadRequest.SendWebRequest();

			if (_uploadRequest.isNetworkError || _uploadRequest.isHttpError)
			{
				_progressUpdateAction(string.Format("Create Failure! {0}", _uploadRequest.error), 100);
				_publishingFinishedAction(false);
			}
			else
			{
				// A transport-level success can still carry a service error, which is signalled by
				// result not being "ok".
				UploadResultData result =
					JsonUtility.FromJson<UploadResultData>(_uploadRequest.downloadHandler.text);
				if (result.HasError)
				{
					_progressUpdateAction(string.Format("Create Failure! {0}", result.message), 100);
					_publishingFinishedAction(false);
				}
				else
				{
					_progressUpdateAction("Item Created", 50);

					// Writes the new identifier back into the shared metadata and asks the owner
					// to persist it, so a later publish skips creation and goes straight to
					// update.
					meta.CustomIdentifier = result.identifier;
					_updateSerializedDataAction();
				}
			}
			_uploadRequest = null;
			// Runs on both success and failure; the caller tells them apart by whether the
			// identifier was set.
			doneCallback();
		}

		private IEnumerator UploadData(string accessToken, PublishedMetadata meta, string contentFolderPath,
			string previewImagePath, IList<string> tags)
		{
			List<IMultipartFormSection> formData = new()
			{
				new MultipartFormDataSection("identifier", meta.CustomIdentifier),
				new MultipartFormDataSection("title", meta.Name),
				new MultipartFormDataSection("description", meta.Description),
				new MultipartFormDataSection("meta", JsonUtility.ToJson(meta)),
				new MultipartFormDataSection("tags", string.Join(",", tags.ToArray()))
			};
			
			// Compresses the whole folder into memory, so the entire payload is held as one byte
			// array.
			byte[] zipData = ZipUtils.CompressDirectory(contentFolderPath);
			byte[] previewData = GetPreviewData(previewImagePath);

			formData.Add(new MultipartFormFileSection("payload", zipData));
			// The preview part is sent only when the image file exists.
			if (previewData != null)
			{
				formData.Add(new MultipartFormFileSection("preview", previewData));
			}
			
			_uploadRequest = UnityWebRequest.Post(UpdateUrl, formData);
			_uploadRequest.SetRequestHeader("Authorization", "JWT " + accessToken);
			yield return _uploadRequest.SendWebRequest();

			// Only network or HTTP errors count as failure here; the response body is not parsed
			// the way it is in CreateItem.
			if (_uploadRequest.isNetworkError || _uploadRequest.isHttpError)
			{
				_progressUpdateAction(string.Format("Upload Failure! {0}", _uploadRequest.error), 100);
				_publishingFinishedAction(false);
			}
			else
			{
				_progressUpdateAction("SUCCESS! Item submitted :D", 100);
				_publishingFinishedAction(true);
			}

			_uploadRequest = null;
		}

		/// <summary>
		/// Reports a fixed 50 percent while a request is in flight rather than measuring bytes
		/// sent; MapPublisher calls this at most once per second.
		/// </summary>
		public void Update()
		{
			if (_uploadRequest == null) return;
			_progressUpdateAction("Uploading...", 50);
		}

		/// <summary>
		/// Returns null when the file is missing, which UploadData takes as "no preview".
		/// </summary>
		private static byte[] GetPreviewData(string previewImagePath)
		{
			System.IO.FileInfo previewImage = new(previewImagePath);
			return previewImage.Exists ? System.IO.File.ReadAllBytes(previewImagePath) : null;
		}

		private static IEnumerator GetAccessToken(Action<string> finishedAction)
		{
			UnityWebRequest request = new(AuthUrl, "POST");
			string stringData = JsonUtility.ToJson(new AuthData
			{
				username = "YOUR_USERNAME",
				password = "YOUR_PASSWORD"
			});

			byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(stringData);
			// The credentials go as a raw UTF-8 JSON body with a JSON content type instead of a
			// multipart form.
			request.uploadHandler = new UploadHandlerRaw(bodyRaw);
			request.downloadHandler = new DownloadHandlerBuffer();
			request.SetRequestHeader("Content-Type", "application/json");
			
			yield return request.SendWebRequest();
			if (!request.isNetworkError && !request.isHttpError)
			{
				string s = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);
				AccessTokenData token = JsonUtility.FromJson<AccessTokenData>(s);
				// If the response has no access_token field, JsonUtility leaves it null and the
				// caller treats that as access denied.
				finishedAction(token.access_token);
			}
			else
			{
				finishedAction(null);
			}
		}
	}
	
	[Serializable]
	public class AccessTokenData
	{
		[SerializeField] public string access_token;
	}
	
	[Serializable]
	public class AuthData
	{
		[SerializeField] public string username;
		[SerializeField] public string password;
	}
	
	[Serializable]
	public class UploadResultData
	{
		[SerializeField] public string result;
		[SerializeField] public string message;
		[SerializeField] public string identifier;

		/// <summary>
		/// Any value other than exactly "ok", including a missing result, counts as an error.
		/// </summary>
		public bool HasError => result != "ok";
	}
}
