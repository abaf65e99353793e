/*
 * Draws the editor minimap in two layers. The ground layer is a Texture2D captured from the
 * minimap camera and recaptured every second. The render layer shows the camera's render texture
 * directly. A rectangle marks the part of the map the editor camera shows. LateInit waits for the
 * end of the frame before reading the parent RectTransform size, then fits the container to the
 * map's aspect ratio. Clicking or dragging converts the pointer to a 0-to-1 map position and
 * passes it to EditorCamera.SetOnRelativePosition. For each capture the camera's culling mask is
 * switched to ground and then back to objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI.InGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MapEditor
{
    using System.IO;
    using Assemblies.Common;
    using JetBrains.Annotations;
    using Maps;
    using Object = System.Object;
    using Utils;

    public class EditorMiniMap : MonoBehaviour
    {
        /// <summary>
        /// Seconds between ground recaptures.
        /// </summary>
        private const float GroundUpdateInterval = 1f;

        [SerializeField]
        private Camera _minimapCamera;

        [SerializeField]
        private CanvasScaler _canvasScaler;
        [SerializeField]
        private RectMask2D _mask;
        [SerializeField]
        private RectTransform _containerRect;
        [SerializeField]
        private RawImage _groundLayer;

        [SerializeField]
        private RawImage _renderLayer;
        
        [SerializeField]
        private RectTransform _cameraRect;
        
        /// <summary>
        /// Map rows divided by columns.
        /// </summary>
        private float _ratio = 0;
        /// <summary>
        /// Countdown in seconds until the next ground recapture.
        /// </summary>
        private float _updateTime;
        /// <summary>
        /// This component creates and owns this texture, and destroys the previous one whenever it
        /// is replaced.
        /// </summary>
        private Texture2D _groundTexture;

        /// <summary>
        /// Position of the view rectangle in container units.
        /// </summary>
        private Vector2 _cameraViewPosition;

        private void Start()
        {
            // Deferred through a coroutine so the size is read only after the frame's layout has
            // finished.
            this.StartCoroutine(this.LateInit());
        }

        private IEnumerator LateInit()
        {
            yield return new WaitForEndOfFrame();
            Rect parentRect = GetComponent<RectTransform>().rect;
            _ratio = ((float) Map.Default.Rows / (float) Map.Default.Columns);
            // A ratio below 1 (a wide map) keeps the full width and scales the height. A 200x100
            // map in a 300x300 parent gives a 300x150 container. Otherwise the width is the height
            // divided by the ratio.
            _containerRect.sizeDelta = _ratio < 1 ? 
                new Vector2(parentRect.width, (float)Mathf.RoundToInt(parentRect.height * _ratio)) : 
                new Vector2((float)Mathf.RoundToInt(parentRect.width / _ratio), parentRect.height);
            // Offsets are zeroed so both layers have no inset from their anchors.
            _groundLayer.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            _groundLayer.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            _renderLayer.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            _renderLayer.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            ResizeCameraRect();
            // Both layers stay disabled while their textures are assigned and are enabled together
            // afterwards.
            _groundLayer.enabled = false;
            this.RefreshGroundTexture();
            _renderLayer.enabled = false;
            _renderLayer.texture = this.GetCameraTexture();
            _groundLayer.enabled = true;
            _renderLayer.enabled = true;
            _mask.enabled = true;

            // Restarts the countdown, since the ground was just captured.
            this._updateTime = GroundUpdateInterval;
        }

        private void ResizeCameraRect()
        {
            // The visible fraction of the map times the container size: 32 of 128 columns in a
            // 300-unit container gives 75, rounded up.
            int width = Mathf.CeilToInt(_containerRect.rect.width *
                                        (EditorCamera.Default.GetTilesPerWidth() / Map.Default.Columns));
            int height =  Mathf.CeilToInt(_containerRect.rect.height *
                                        (EditorCamera.Default.GetTilesPerHeight() /
                                         Map.Default.Rows));
            _cameraRect.sizeDelta = new Vector2(width, height);
        }

        private void OnDestroy()
        {
            this._renderLayer.texture = null;
            StopAllCoroutines();
            // Only the ground texture is destroyed, because this component created it. The render
            // texture belongs to the camera, so only the reference to it is cleared.
            if (this._groundTexture != null)
            {
                Destroy(this._groundTexture);
                this._groundTexture = null;
            }
        }

        private void RefreshGroundTexture()
        {
            // The new texture is assigned before the old one is destroyed, so the layer never
            // shows a destroyed texture.
            Texture2D oldGround = this._groundTexture;
            this._groundTexture = this.GetGroundTexture();
            _groundLayer.texture = this._groundTexture;
            if (oldGround != null)
            {
                Destroy(oldGround);
            }
        }

        private RenderTexture GetCameraTexture()
        {

           return _minimapCamera.targetTexture;

        }
        public Texture2D GetGroundTexture()
        {
            // ReadPixels copies from the active render texture, so the previous active texture is
            // saved here and restored afterwards.
            RenderTexture oldActive = RenderTexture.active;
            RenderTexture targetTexture = this._minimapCamera.targetTexture;
            RenderTexture.active = targetTexture;
            _minimapCamera.cullingMask = Utils.MaskExtensions.GetMask(Utils.Mask.MinimapGround);
            // Renders only the ground layer into the target texture. ReadPixels copies it into a
            // new texture and Apply uploads that copy.
            _minimapCamera.Render();
            Texture2D returnValue = new Texture2D(targetTexture.width, targetTexture.height, TextureFormat.ARGB32, false);
            returnValue.ReadPixels(new Rect(0, 0, targetTexture.width, targetTexture.height), 0, 0);
            returnValue.Apply();
            RenderTexture.active = oldActive;
            // Switching the mask back means the camera's regular rendering into the same target
            // shows only objects over the captured ground.
            _minimapCamera.cullingMask = Utils.MaskExtensions.GetMask(Utils.Mask.MinimapObjects);
            return returnValue;

        }

        public void Update()
        {
            this.ResizeCameraRect();
            // Tile position divided by the map size, times container size: x = 64 on a 128-column
            // map in a 300-unit container gives 150.
            _cameraViewPosition.x = EditorCamera.Default.transform.position.x / Map.Default.Columns * _containerRect.sizeDelta.x;
            _cameraViewPosition.y = EditorCamera.Default.transform.position.y / Map.Default.Rows * _containerRect.sizeDelta.y;
            _cameraRect.anchoredPosition = _cameraViewPosition;

            // Uses scaled time, so refreshes pause while the time scale is 0.
            this._updateTime -= Time.deltaTime;
            if (this._updateTime <= 0f)
            {
                this._updateTime = GroundUpdateInterval;
                this.RefreshGroundTexture();
            }
        }

        private Vector2 _transformToAbsolutePosition(Vector2 position)
        {
            // Same tile-to-container conversion that Update uses for the view rectangle.
            float xPosition = (position.x / Map.Default.Columns) * _containerRect.sizeDelta.x;
            float yPosition = (position.y / Map.Default.Rows) * _containerRect.sizeDelta.y;
            return new Vector2(xPosition, yPosition);
        }

        private Vector2 _transformToRelativePosition(Vector2 position)
        {
            Vector2 canvasReferenceResolution = _canvasScaler.referenceResolution;
            // Scales screen pixels to canvas units by the ratio of screen width to reference
            // width. With a 3840 screen and a 1920 reference, a point 300 pixels past the
            // container's bottom-left corner in a 300-unit container gives 300 / 300 / 2 = 0.5.
            float ratio = Screen.width / canvasReferenceResolution.x;
            Vector3[] corners = new Vector3[4];
            _containerRect.GetWorldCorners(corners);
            
            Vector2 objectPosition = position - (Vector2) corners[0];
            return new Vector2(objectPosition.x / _containerRect.sizeDelta.x, objectPosition.y / _containerRect.sizeDelta.y) / ratio;
            
        }

        [UsedImplicitly]
        public void OnDrag(BaseEventData data)
        {
            // Pointer input is ignored while input is blocked.
            if (Utils.InputManager.InputBlocked)
            {
                return;
            }
            PointerEventData pointerData = (PointerEventData)data;
            
            EditorCamera.Default.SetOnRelativePosition(_transformToRelativePosition(pointerData.position));
        }

        [UsedImplicitly]
        public void OnPointerDown(BaseEventData data)
        {
            if (Utils.InputManager.InputBlocked)
            {
                return;
            }
            PointerEventData pointerData = (PointerEventData) data;

            // Uses the press position, so a single click jumps the camera to that spot.
            EditorCamera.Default.SetOnRelativePosition(_transformToRelativePosition(pointerData.pressPosition));
        }

        private void SaveTextureToDesktop(Texture2D texture)
        {
            // Writes the texture as a PNG named after the active scene into the user's Desktop
            // folder.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            byte[] data = texture.EncodeToPNG();
            File.WriteAllBytes(folder.AddPath(SceneManager.GetActiveScene().name + ".png"), data);
        }

        public void Resize()
        {
            // Runs LateInit again, which recomputes the sizes and recaptures the ground texture.
            this.StartCoroutine(this.LateInit());
        }
    }
}
