/*
 * Panel for publishing a map, where the user edits its name and description. OnEnable clears the
 * fields, then SetData fills them from the metadata and stores the content path and the callbacks.
 * OnClickPublish copies the edited text back into the same metadata object and hands it to
 * MapPublisher.Default with fixed tags. Progress arrives at OnProgressUpdate, and the end of the
 * run at OnPublishingDone, which re-enables the button and closes the menu only on success.
 */
using System;
using System.Collections.Generic;
using Assemblies.Common;
using Configuration;
using JetBrains.Annotations;
using MapEditor.Menu;
using Services;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor.Publishing
{
	public class PublishMapMenu : MonoBehaviour
	{
		[SerializeField] private BuildConfig _buildConfig;
		[SerializeField] private InputField _nameInputField;
		[SerializeField] private InputField _descriptionInputField;
		[SerializeField] private Image _previewImage;
		[SerializeField] private Text _progressText;
		[SerializeField] private ProgressBar _progressBar;
		[SerializeField] private Button _publishButton;

		private PublishedMetadata _metadata;
		private string _contentPath;
		private string _imagePath;
		private Action<PublishedMetadata> _publishingFinishedAction;
		private Action _updateSerializedDataAction;

		private void Awake()
		{
			// Creates a SteamManager only when Steam is enabled and none exists yet; the app
			// identifier is set on the static first, so it is already in place when the component
			// is added.
			if (_buildConfig.SteamManagerEnabled && FindObjectOfType<SteamManager>() == null)
			{
				SteamManager.SteamAppIdentifier = _buildConfig.SteamAppIdentifier;
				new GameObject("Steam Manager").AddComponent<SteamManager>();
			}
		}

		/// <summary>
		/// Runs each time the panel opens, so leftover text and progress from an earlier publish
		/// are cleared before SetData refills them.
		/// </summary>
		private void OnEnable()
		{
			_nameInputField.text = string.Empty;

			_descriptionInputField.text = string.Empty;

			_previewImage.sprite = null;

			_progressText.text = string.Empty;

			_publishButton.interactable = true;

			_progressBar.gameObject.SetActive(false);
		}

		public void SetData(PublishedMetadata metadata, string imagePath, Action updateSerializedDataAction,
			Action<PublishedMetadata> publishingFinishedAction)
		{
			_metadata = metadata;
			// The content folder sits under Unity's persistent data path, joined with the folder
			// name stored in the metadata.
			_contentPath = Application.persistentDataPath.AddPath(metadata.ContentFolderName);
			_imagePath = imagePath;

			_previewImage.sprite = LoadNewSprite(imagePath);

			_nameInputField.text = metadata.Name;
			_descriptionInputField.text = metadata.Description;
			_updateSerializedDataAction = updateSerializedDataAction;
			_publishingFinishedAction = publishingFinishedAction;
		}

		[UsedImplicitly]
		public void OnClickPublish()
		{
			_publishButton.interactable = false;
			// Callbacks are registered again on every click, which replaces those from an earlier
			// publish in each publisher.
			MapPublisher.Default.SetupCallback(_updateSerializedDataAction, OnProgressUpdate, OnPublishingDone);

			_metadata.Name = _nameInputField.text;
			_metadata.Description = _descriptionInputField.text;

			MapPublisher.Default.CreateOrUpdateMap(_metadata, _contentPath, _imagePath, new List<string>
			{
				"map",
				"skirmish"
			});
		}

		private void OnPublishingDone(bool success)
		{
			// Called on failure as well as success, with the metadata that may now hold a newly
			// created identifier.
			_publishingFinishedAction?.Invoke(_metadata);
			_publishButton.interactable = true;
			_progressBar.gameObject.SetActive(false);
			if (success) OnClickClose();
		}

		[UsedImplicitly]
		public void OnClickClose()
		{
			MapEditorMenu.Default.ToggleMenu();
		}

		private void OnProgressUpdate(string text, float percentage)
		{
			_progressText.text = text;
			_progressBar.gameObject.SetActive(true);
			// Publishers report 0 to 100, while the bar takes 0 to 1; for example, 50 becomes 0.5.
			_progressBar.SetProgress(percentage / 100);
		}

		private Sprite LoadNewSprite(string filePath, float pixelsPerUnit = 100.0f)
		{
			Texture2D spriteTexture = LoadTexture(filePath);
			if (spriteTexture == null) return null;

			// The pivot is the bottom-left corner, and the sprite covers the whole texture.
			Sprite newSprite = Sprite.Create(spriteTexture,
				new Rect(0, 0, spriteTexture.width, spriteTexture.height),
				new Vector2(0, 0),
				pixelsPerUnit);

			return newSprite;
		}

		private Texture2D LoadTexture(string filePath)
		{
			if (!System.IO.File.Exists(filePath)) return null;
			
			byte[] byteArray = System.IO.File.ReadAllBytes(filePath);

			// The 2x2 size is only a starting size, since LoadImage resizes the texture to the
			// image; bytes it can't decode give null.
			Texture2D tex = new(2, 2);
			return tex.LoadImage(byteArray) ? tex : null;
		}
	}
}
