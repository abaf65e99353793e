/*
 * Draws the minimap from three stacked layers: a ground snapshot, the minimap camera's live render
 * and the fog of war texture. It also shows a rectangle for the main camera's view and short-lived
 * colored markers. Start sizes the container to the map's aspect and takes the first ground
 * snapshot. Update moves the view rectangle each frame and retakes the snapshot every 60 seconds.
 * Pointer events turn screen positions into map fractions, which either move the main camera or
 * are posted as a notification while an ability is active. Marker notifications draw from a small
 * pool, and markers return after ten seconds.
 */
namespace UI.BottomPanel.MiniMapPanel
{
    #region Usings

    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    using Assemblies.Common;

    using Configuration;

    using Entities;

    using Fow;

    using JetBrains.Annotations;

    using Level.Notifications;

    using Maps;

    using Services;

    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Utils;

    #endregion

    public class MiniMap : MonoBehaviour
    {
        #region Static Fields

        #region Public events

        /// <summary>
        /// Posted with the position from _transformToRelativePosition when the acting button is
        /// pressed while an ability is active.
        /// </summary>
        public const string MinimapClickNotification = "MiniMap.MinimapClick";
        /// <summary>
        /// Observed from Start on. UserInfo must be a MiniMapNotification, otherwise the
        /// notification is ignored.
        /// </summary>
        public const string MinimapMarkerNotification = "MiniMap.MinimapMarker";

        #endregion

        /// <summary>
        /// Seconds between ground snapshots, counted down in Update.
        /// </summary>
        private const float GroundUpdateInterval = 60.0f;

        [SerializeField]
        private RectMask2D _mask;

        [SerializeField]
        private RectTransform _containerRect;

        [SerializeField]
        private RawImage _groundLayer;

        [SerializeField]
        private RawImage _renderLayer;

        [SerializeField]
        private RawImage _fogLayer;

        [SerializeField]
        private RectTransform _cameraRect;

        [SerializeField]
        private Image _coloredModeImage;

        [SerializeField]
        private Image _backgroundModeImage;

        [SerializeField]
        private GameObject _minimapMarkerPrefab;

        private static MiniMap _default;

        /// <summary>
        /// Holds hidden markers and is prefilled with PoolSize in Awake. It grows beyond that when
        /// more markers are live at once, because GetMinimapMarker creates new ones when the queue
        /// is empty and returned markers are always enqueued.
        /// </summary>
        private readonly Queue<MiniMapMarker> _minimapMarkersPool = new Queue<MiniMapMarker>(PoolSize);
        private const int PoolSize = 3;

        #endregion

        #region Fields

        /// <summary>
        /// Rows divided by columns; Start uses it to fit the container to the map's shape.
        /// </summary>
        private float _ratio;
        /// <summary>
        /// Half of this tile offset is added to the camera's y in Update before scaling.
        /// </summary>
        private float _bottomOffsetTiles;
        private float _updateTime = 0.0f;
        private Vector2 _cameraViewPosition;
        #endregion
        #region Public Properties

        /// <summary>
        /// True when the colored mode image is hidden, which OnAlliedModeChange does for allied
        /// mode.
        /// </summary>
        public bool IsAlliedMode
        {
            get
            {
                return !this._coloredModeImage.enabled;
            }
        }

        #endregion

        #region Properties

        #region Public Properties

        /// <summary>
        /// Returns the instance registered in Awake, or searches the scene if it is read before
        /// then.
        /// </summary>
        public static MiniMap Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<MiniMap>();
                }
                return _default;
            }
        }

        #endregion

        #endregion

        #region Public Methods and Operators

        private void Awake()
        {
            // Registers this instance first, so Default needs no scene search afterward.
            _default = this;
            for (var i = 0; i < PoolSize; i++)
            {
                // Each new marker is hidden and queued at once. Because the name uses the pool
                // count at creation, the markers are named MiniMapMarker0 to MiniMapMarker2.
                this.ReturnMinimapMarker(CreateMinimapMarker());
            }
        }

        private void Start()
        {
            var rect = this.GetComponent<RectTransform>().rect;
            this._ratio = (float)Map.Default.Rows / Map.Default.Columns;
            this._bottomOffsetTiles = MainCamera.Default.GetTilesPerHeightOffset();

            // The longer map side fills the panel. For example, 64 rows by 128 columns gives a
            // ratio of 0.5, so a 200 by 200 panel gets a 200 by 100 container. A ratio of 2 gives
            // a width of 100 instead.
            this._containerRect.sizeDelta = this._ratio < 1f
                                                ? new Vector2(rect.width, Mathf.RoundToInt(rect.height * this._ratio))
                                                : new Vector2(Mathf.RoundToInt(rect.width / this._ratio), rect.height);

            // Stretches all three layers to fill the container exactly.
            this._groundLayer.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            this._groundLayer.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            this._renderLayer.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            this._renderLayer.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            this._fogLayer.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            this._fogLayer.GetComponent<RectTransform>().offsetMax = Vector2.zero;

            // The view rectangle is the container scaled by the share of the map the main camera
            // covers, rounded up.
            var cameraRectWidth = Mathf.CeilToInt(this._containerRect.rect.width * (MainCamera.Default.GetTilesPerWidth() / Map.Default.Columns));
            var cameraRectHeight = Mathf.CeilToInt(this._containerRect.rect.height * (MainCamera.Default.GetTilesPerHeight() / Map.Default.Rows));

            this._cameraRect.sizeDelta = new Vector2(cameraRectWidth, cameraRectHeight);

            this._groundLayer.enabled = false;
            this._groundLayer.texture = this.GetGroundTexture();
            this._renderLayer.enabled = false;
            this._renderLayer.texture = this.GetCameraTexture();
            this._fogLayer.texture = this.GetFogTexture();
            // The fog layer is shown only when fog of war is enabled, because GetFogTexture
            // returns null otherwise.
            this._fogLayer.enabled = this._fogLayer.texture != null;

            this._groundLayer.enabled = true;
            this._renderLayer.enabled = true;

            // Markers are accepted only after the container size they are placed with has been set
            // above.
            NotificationCenter.Default.AddObserver(AddMinimapMarker, MinimapMarkerNotification);
            this._mask.enabled = true;

            // A snapshot was just taken, so the next one is a full interval away.
            this._updateTime = GroundUpdateInterval;
        }

        private void AddMinimapMarker([NotNull]Notification notification)
        {
            var miniMapNotification = notification.UserInfo as MiniMapNotification;
            if (miniMapNotification == null)
            {
                return;
            }
            var marker = this.GetMinimapMarker();
            marker.SetColor(miniMapNotification.Color);
            marker.Place(this._transformToAbsolutePosition(miniMapNotification.Position));
            // The marker goes back to the pool after ten seconds via RemoveMarker.
            this.StartCoroutine(this.RemoveMarker(marker));
        }

        private IEnumerator RemoveMarker(MiniMapMarker marker)
        {
            yield return new WaitForSeconds(10f);
            this.ReturnMinimapMarker(marker);
        }

        private void OnDestroy()
        {
            this._renderLayer.texture = null;
            NotificationCenter.Default.RemoveObserver(this.AddMinimapMarker, null);
            // Also drops pending RemoveMarker coroutines, so those markers are not returned.
            this.StopAllCoroutines();
        }

        private Texture GetFogTexture()
        {
            var fow = Map.Default.GetComponent<FogOfWar>();
            // Null means fog of war is disabled, and callers use this to hide the fog layer.
            return fow.enabled ? fow.FinalFogTexture : null;
        }

        private RenderTexture GetCameraTexture()
        {
            // Looks up the scene object named MinimapCamera by name on every call.
            var miniMapCamera = GameObject.Find("MinimapCamera").GetComponent<Camera>();
            return miniMapCamera.targetTexture;
        }

        /// <summary>
        /// Renders the minimap camera once with only the ground mask into its target texture. It
        /// copies the pixels into a new Texture2D, restores the previously active render texture
        /// and switches the camera back to the objects mask. The caller owns the returned texture,
        /// and Update destroys the old one before replacing it.
        /// </summary>
        private Texture2D GetGroundTexture()
        {
            var miniMapCamera = GameObject.Find("MinimapCamera").GetComponent<Camera>();

            //changing camera. All this to get a texture of mini map

            var oldRenderTexture = RenderTexture.active;
            var texture = miniMapCamera.targetTexture;

            // ReadPixels copies from RenderTexture.active, so the camera's target must be active
            // during the copy.
            RenderTexture.active = texture;
            miniMapCamera.cullingMask = Mask.MinimapGround.GetMask();

            miniMapCamera.Render();
            var groundTexture = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false);
            groundTexture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
            groundTexture.Apply();
            RenderTexture.active = oldRenderTexture;

            // Back on objects only, the camera's live render in _renderLayer draws units over the
            // ground snapshot.
            miniMapCamera.cullingMask = Mask.MinimapObjects.GetMask();

            return groundTexture;
        }

        public void Update()
        {
            // Maps the main camera's world position to container pixels. For example, x 64 on a
            // 128-column map in a 200-wide container gives 100.
            this._cameraViewPosition.x = MainCamera.Default.transform.position.x / Map.Default.Columns * this._containerRect.sizeDelta.x;
            // The y position is first shifted up by half of _bottomOffsetTiles, then scaled the
            // same way.
            this._cameraViewPosition.y = (MainCamera.Default.transform.position.y  + this._bottomOffsetTiles / 2) / Map.Default.Rows * this._containerRect.sizeDelta.y;
            this._cameraRect.anchoredPosition = this._cameraViewPosition;

            this._updateTime -= Time.deltaTime;
            if (this._updateTime <= 0)
            {
                this._updateTime = GroundUpdateInterval;
                // Each GetGroundTexture call allocates a new texture, so the previous snapshot is
                // destroyed first.
                Destroy(this._groundLayer.texture);
                this._groundLayer.texture = this.GetGroundTexture();
            }
        }

        private Vector2 _transformToAbsolutePosition(Vector2 position)
        {
            // Same scaling as the view rectangle, but without the vertical offset.
            var x = position.x / Map.Default.Columns * this._containerRect.sizeDelta.x;
            var y = position.y / Map.Default.Rows * this._containerRect.sizeDelta.y;
            return new Vector2(x, y);
        }

        /// <summary>
        /// Turns a screen position into a fraction of the container. It subtracts the container's
        /// bottom-left world corner and divides by the container size. It then divides by the
        /// screen width over the canvas reference width, which undoes the canvas scaling; a 1920
        /// reference on a 3840-wide screen gives a ratio of 2.
        /// </summary>
        private Vector2 _transformToRelativePosition(Vector2 position)
        {
            var resolution = FindObjectOfType<Canvas>().GetComponent<CanvasScaler>().referenceResolution;
            var ratio = Screen.width / resolution.x;
            var corners = new Vector3[4];
            this._containerRect.GetWorldCorners(corners);
            var translatedPosition = position - (Vector2)corners[0];
            return new Vector2(translatedPosition.x / this._containerRect.sizeDelta.x,
                translatedPosition.y / this._containerRect.sizeDelta.y) / ratio;
        }

        #region Event Triggers

        [UsedImplicitly]
        public void OnDrag([NotNull]BaseEventData data)
        {
            if (InputManager.InputBlocked)
            {
                return;
            }
            // While dragging, the main camera follows the pointer's current position.
            MainCamera.Default.SetOnRelativePosition(this._transformToRelativePosition((data as PointerEventData).position));
        }

        [UsedImplicitly]
        public void OnPointerDown([NotNull]BaseEventData data)
        {
            if (InputManager.InputBlocked)
            {
                return;
            }
            var pointerData = data as PointerEventData;
            // With no ability active, any press moves the camera. With one, the acting button
            // (right in the default setup, left otherwise) posts MinimapClickNotification, and any
            // other button moves the camera.
            if (!Abilities.AbilityGroupManager.Default.HasAbility())
            {
                MainCamera.Default.SetOnRelativePosition(this._transformToRelativePosition(pointerData.pressPosition));
            }
            else if ((Abilities.AbilityGroupManager.Default.IsDefaultSetup() && pointerData.button == PointerEventData.InputButton.Right)
                || (!Abilities.AbilityGroupManager.Default.IsDefaultSetup() && pointerData.button == PointerEventData.InputButton.Left))
            {
                NotificationCenter.Default.PostNotification(MinimapClickNotification, this, this._transformToRelativePosition(pointerData.pressPosition));
            }
            else
            {
                MainCamera.Default.SetOnRelativePosition(this._transformToRelativePosition(pointerData.pressPosition));
            }
        }

        #endregion

        #region Custom Events

        public void RefreshTextures()
        {
            // Rereads the fog texture and shows the fog layer only if one exists.
            this._fogLayer.texture = this.GetFogTexture();
            this._fogLayer.enabled = this._fogLayer.texture != null;
        }

        #endregion

        #endregion

        [UsedImplicitly]
        public void OnAlliedModeChange(bool isAlliedMode)
        {
            this._coloredModeImage.enabled = !isAlliedMode;
            // Other components receive the new mode as the notification's data.
            NotificationCenter.Default.PostNotification("Minimaped.ChangeColoringSchemeNotification", this, isAlliedMode);
        }

        [UsedImplicitly]
        public void OnBacgroundModeChange(bool isBackgroundEnabled)
        {
            // The mode image and the ground layer are toggled in opposite ways.
            this._backgroundModeImage.enabled = !isBackgroundEnabled;
            this._groundLayer.enabled = isBackgroundEnabled;
        }

        private MiniMapMarker CreateMinimapMarker()
        {
            var minimapMarkerObject = Instantiate(this._minimapMarkerPrefab);
            minimapMarkerObject.name = "MiniMapMarker" + this._minimapMarkersPool.Count;
            minimapMarkerObject.transform.SetParent(this._containerRect);
            return minimapMarkerObject.GetComponent<MiniMapMarker>();
        }

        private void ReturnMinimapMarker(MiniMapMarker miniMapMarker)
        {
            miniMapMarker.gameObject.SetActive(false);
            this._minimapMarkersPool.Enqueue(miniMapMarker);
        }

        private MiniMapMarker GetMinimapMarker()
        {
            // Uses a pooled marker, or creates one if the pool is empty. Either way the marker is
            // activated before it is returned.
            var result = this._minimapMarkersPool.Count == 0 ? this.CreateMinimapMarker() : this._minimapMarkersPool.Dequeue();
            result.gameObject.SetActive(true);
            return result;
        }

        private void SaveTextureToDesktop(Texture2D texture)
        {
            var desktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            var bytes = texture.EncodeToPNG();
            File.WriteAllBytes(desktop.AddPath(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + ".png"), bytes);
        }
    }
}
