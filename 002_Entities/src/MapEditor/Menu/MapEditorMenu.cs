/*
 * Drives the map editor's in-game menu and switches between it and four child panels:
 * confirmation, save, load and publish. A static Default instance is set in Awake, or found lazily
 * in the active scene, and the other panels use it to close back to this menu through ToggleMenu.
 * Starting a new map asks for confirmation first, then clears the working-copy save, creates a
 * fresh CustomMapContext and reloads the current scene. Publishing writes the serialized map and a
 * PNG preview under the persistent data path. It then gives the publish panel two callbacks: one
 * rewrites the map file before upload, and one stores the returned metadata and saves.
 */
using System;
using System.IO;
using System.Linq;
using Assemblies.Common;
using JetBrains.Annotations;
using MapEditor.Context;
using MapEditor.Publishing;
using Services;
using UI.InGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace MapEditor.Menu
{
	public class MapEditorMenu : MonoBehaviour
	{
		public const string MapName = "map.json";

		[SerializeField] private ConfirmationPanel _confirmationPanel;
		[SerializeField] private SaveMapMenu _saveMapPanel;
		[SerializeField] private LoadMapMenu _loadMapPanel;
		[SerializeField] private PublishMapMenu _publishMapMenu;

		private static MapEditorMenu _default;

		public static MapEditorMenu Default
		{
			get
			{
				if (_default == null)
				{
					// Used when Default is read before any Awake has set it; FirstOrDefault gives
					// null when the scene has no such menu.
					_default = ZallaraGameAssetProvider.Default.FindAllInActiveScene<MapEditorMenu>().FirstOrDefault();
				}
				return _default;
			}
		}

		private void Awake()
		{
			// Awake overwrites the cache, so the most recently awakened instance becomes Default.
			// All child panels start hidden.
			_default = this;
			_saveMapPanel.gameObject.SetActive(false);
			_loadMapPanel.gameObject.SetActive(false);
			_publishMapMenu.gameObject.SetActive(false);
			_confirmationPanel.gameObject.SetActive(false);
		}

		[UsedImplicitly]
		public void OnNewMapClick()
		{
			// The confirmation's cancel action is ToggleMenu, so cancelling reopens this menu;
			// only confirming runs the reset below.
			Default.ShowConfirmationPanel(
				"Unsaved progress will be lost! Are you sure?",
				() =>
				{
					// Delete last session stuff and start a new one.
					if (CustomMapContext.Default != null)
					{
						Destroy(CustomMapContext.Default);
					}

					// The working-copy save is deleted before the new context is created and the
					// scene reloads, so the previous session's working data is gone when the scene
					// starts again.
					ES2.Delete(MapEditor.WorkingCopySavePath);
					CustomMapContext.Create();

					SceneManager.LoadScene(SceneManager.GetActiveScene().name);
				});
		}

		[UsedImplicitly]
		public void OnSaveAsClick()
		{
			// Swap menus
			gameObject.SetActive(false);
			// This menu hides itself while the panel is shown. The panel goes back through
			// MapEditorMenu.ToggleMenu when it closes.
			_saveMapPanel.gameObject.SetActive(true);

			// Reload save data.
			_saveMapPanel.ReloadData();
		}

		[UsedImplicitly]
		public void OnLoadClick()
		{
			// Swap menus
			gameObject.SetActive(false);
			_loadMapPanel.gameObject.SetActive(true);

			// Reload save data.
			_loadMapPanel.ReloadData();
		}

		[UsedImplicitly]
		public void OnPublishClick()
		{ 
			// With no map context there is nothing to publish, and the menu stays open.
			if (CustomMapContext.Default == null)
			{
				return;
			}

			// Generate preview
			string contentFolderName = CustomMapContext.Default.CustomMapData.PublishedMetadata.ContentFolderName;
			// The first publish picks a folder named by a new Guid under the saves path and stores
			// it in the metadata. Later publishes reuse the same folder name.
			if (string.IsNullOrEmpty(contentFolderName))
			{
				contentFolderName = MapEditor.MapEditorSavesPath.AddPath(Pathfinding.Util.Guid.NewGuid().ToString());
				CustomMapContext.Default.CustomMapData.PublishedMetadata.ContentFolderName = contentFolderName;
			}

			float mapAspectRatio = CustomMapContext.Default.CustomMapData.AspectRatio;
			// The preview texture is rendered at the map's own aspect ratio before the folder is
			// written.
			if (!CreateDataFolder(contentFolderName, CustomMapContext.Default.SerializeMapData(), MapEditor.Default.GetMapPreviewTexture(mapAspectRatio)))
			{
				return;
			}

			// Swap menus
			gameObject.SetActive(false);
			_publishMapMenu.gameObject.SetActive(true);

			// This is the path CreateDataFolder wrote the PNG to: the folder name plus ".png",
			// next to the folder rather than inside it.
			string mapPreviewPath = Application.persistentDataPath.AddPath(contentFolderName + ".png");
			_publishMapMenu.SetData(
				CustomMapContext.Default.CustomMapData.PublishedMetadata,
				mapPreviewPath,
				// Refresh the map data in the content folder before it is uploaded.
				() => { UpdateDataFolder(contentFolderName, CustomMapContext.Default.SerializeMapData()); },
				// Upon success, update metadata.
				metadata =>
				{
					// The metadata returned by a successful publish replaces the stored one and is
					// persisted through MapEditor.Save.
					CustomMapContext.Default.CustomMapData.PublishedMetadata = metadata;
					MapEditor.Default.Save();
				});
		}

		[UsedImplicitly]
		public void OnExitClick()
		{
			// Delete working objects
			if (CustomMapContext.Default != null)
			{
				Destroy(CustomMapContext.Default.gameObject);
			}
			SceneService.Default.LoadScene(this, "MainMenu", null, null, null);
		}

		/// <summary>
		/// Hides every child panel, then flips this menu. Called while this menu is hidden (as
		/// after ShowConfirmationPanel), it reopens it; called while this menu is shown, it closes
		/// everything.
		/// </summary>
		public void ToggleMenu()
		{
			// Always disable other menus.
			_confirmationPanel.gameObject.SetActive(false);
			_saveMapPanel.gameObject.SetActive(false);
			_loadMapPanel.gameObject.SetActive(false);
			_publishMapMenu.gameObject.SetActive(false);
			// Then toggle this one.
			gameObject.SetActive(!gameObject.activeInHierarchy);
		}

		public void ShowConfirmationPanel(string text, UnityAction action)
		{
			_saveMapPanel.gameObject.SetActive(false);
			_loadMapPanel.gameObject.SetActive(false);
			_publishMapMenu.gameObject.SetActive(false);
			gameObject.SetActive(false);
			_confirmationPanel.gameObject.SetActive(true);
			// Passing ToggleMenu as cancel works because this menu was just deactivated, so
			// toggling brings it back.
			_confirmationPanel.SetConfirmation(text, ToggleMenu, action);
		}

		/// <summary>
		/// Unlike ShowConfirmationPanel, leaves this menu and the other panels as they are. It
		/// returns the panel so the caller can manage it.
		/// </summary>
		public ConfirmationPanel ShowConfirmationPanelOutsideMenu(string text, UnityAction cancelAction, UnityAction confirmAction)
		{
			_confirmationPanel.gameObject.SetActive(true);
			_confirmationPanel.SetConfirmation(text, cancelAction, confirmAction);
			return _confirmationPanel;
		}

		/// <summary>
		/// Deletes any earlier content folder and preview first so no stale files remain. It then
		/// recreates the folder, writes the map JSON as map.json inside it and writes the PNG
		/// beside it.
		/// </summary>
		private bool CreateDataFolder(string contentFolderName, string mapData, Texture2D mapPreview)
		{
			// Create content directory
			var metadataDir = new DirectoryInfo(Application.persistentDataPath.AddPath(contentFolderName));
			if (metadataDir.Exists)
			{
				metadataDir.Delete(true);
			}

			var previewFile = new FileInfo(Application.persistentDataPath.AddPath(contentFolderName + ".png"));
			if (previewFile.Exists)
			{
				previewFile.Delete();
			}

			metadataDir.Create();

			File.WriteAllText(metadataDir.FullName.AddPath(MapName), mapData);

			var previewData = mapPreview.EncodeToPNG();
			File.WriteAllBytes(previewFile.FullName, previewData);
			return true;
		}

		/// <summary>
		/// Rewrites only map.json, and only when the folder already exists; a missing folder is
		/// skipped without error.
		/// </summary>
		private void UpdateDataFolder(string contentFolderName, string mapData)
		{
			var metadataDir = new DirectoryInfo(Application.persistentDataPath.AddPath(contentFolderName));
			if (!metadataDir.Exists)
			{
				return;
			}

			File.WriteAllText(metadataDir.FullName.AddPath(MapName), mapData);
		} 
	}
}
