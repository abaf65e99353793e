/*
 * Moves the orthographic map-editor camera across the map. On each Update, the zoom factor sets
 * the visible width to 32 tiles times the factor. ActualPosition then eases toward TargetPosition
 * or jumps to it, and input from a middle-button drag, screen-edge hovering, the arrow keys and
 * WASD is added to TargetPosition. The transform then takes ActualPosition snapped to a 1/64-tile
 * grid. Both ActualPosition and TargetPosition are clamped by Restrain, which depends on
 * Map.Default and on the half extents computed in UpdateOrthoSize. Default is set in Awake and
 * cleared in OnDestroy.
 */
using System;
using Services;
using UnityEngine;

namespace MapEditor
{
    using Assemblies.Common;
    using Maps;
    using Utils;
    
    
    public class EditorCamera : MonoBehaviour
    {
        
        //Constants
        private const float PixelsPerTile = 64f;
        /// <summary>
        /// A mouse within 10 pixels of a screen edge scrolls the view toward that edge.
        /// </summary>
        private const float MouseEdgeBorder = 10f;

        //Unity Inspector Settings
        [SerializeField]
        private Camera _mainCam;
        [SerializeField]
        private Vector3 _actualPosition;
        [SerializeField]
        private Vector3 _targetPosition;
        [SerializeField]
        private bool _moveSmoothly;
        /// <summary>
        /// Scales the half extents in Restrain. At zoom 1 the half width is 16, so with 1.3 the
        /// camera centre x stays between 20.8 and Columns minus 20.8.
        /// </summary>
        [SerializeField]
        private float _allowOffboundsMapRatio = 1.3f;

        //Unity Properties
        public Camera Camera => _mainCam;

        /// <summary>
        /// Writing this property moves the transform, rounded up to the 1/64-tile pixel grid.
        /// </summary>
        protected Vector3 PerfectPosition
        {
            get => transform.position;
            set => transform.position = SnapToPixel(value);
        }

        /// <summary>
        /// Every write passes through Restrain, so this value stays inside the map bounds.
        /// </summary>
        protected Vector3 ActualPosition
        {
            get => this._actualPosition;
            set => this._actualPosition = this.Restrain(value);
        }

        /// <summary>
        /// Clamped on every write like ActualPosition, so repeated input deltas cannot push the
        /// target past the map edges.
        /// </summary>
        protected Vector3 TargetPosition
        {
            get => this._targetPosition;
            set => this._targetPosition = this.Restrain(value);
        }
        
        /// <summary>
        /// Scales with zoom: at factor 2 twice as many tiles are visible and panning is twice as
        /// fast.
        /// </summary>
        private float ScrollSpeed
        {
            get => SettingsManager.Default.CustomizedScrollSpeed * _zoomFactor;
        }

        //Unity Fields
        private float _width;
        /// <summary>
        /// Half of the visible width and height in world units. UpdateOrthoSize refreshes them
        /// every frame and Restrain reads them; until the first refresh both are zero.
        /// </summary>
        private float _height;
        /// <summary>
        /// Lerp rate. At 60 fps, 10 times deltaTime moves about a sixth of the remaining distance
        /// each frame.
        /// </summary>
        private float _moveSmooth = 10f;
        /// <summary>
        /// World point under the mouse at the end of the previous frame, used for the middle-button
        /// drag delta.
        /// </summary>
        private Vector3 _lockPosition;
        /// <summary>
        /// Kept between 1 and 4 by AdjustZoom.
        /// </summary>
        private float _zoomFactor = 1f;

        //Singleton
        private static EditorCamera _default = null;

        //Public Static Access
        public static EditorCamera Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<EditorCamera>();
                }

                return _default;
            }
        }

        //Unity functions
        public void Awake()
        {
            _default = this;
            // A non-zero serialized position takes priority. Otherwise the camera starts from its
            // current position.
            if (ActualPosition != Vector3.zero)
            {
                this.SetOnPosition(ActualPosition, true);
            }
            else
            {
                this.SetOnPosition(_mainCam.transform.position, true);
            }
        }

        private void OnDestroy()
        {
            _default = null;
        }

        public void Start()
        {
            // Overwrites the field directly, bypassing Restrain.
            _actualPosition = transform.position;
            UpdateOrthoSize();
        }

        //Camera Functions
        public float GetTilesPerWidth()
        {
            // 32 tiles at zoom 1 and 128 tiles at the maximum zoom factor of 4.
            return 32 * _zoomFactor;
        }

        public float GetTilesPerHeight()
        {
            // At 1920x1080 and zoom 1 this gives 1080/1920 × 32 = 18 tiles.
            return (((float) Screen.height / (float) Screen.width)) * GetTilesPerWidth();
        }

        public void AnimateToPosition(Vector2 postiton)
        {
            // Writes the field directly, so Restrain is skipped until the next Update adds a delta
            // through the setter. The z value becomes 0 from the Vector2.
            _targetPosition = postiton;
        }

        public void ShowMarkerOnCurrentMousePosition(Color color)
        {
            Vector3 position = _mainCam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1f));
            MarkerPool.Default.ShowMarker(color, (Vector2) position);
        }

        //Private Functions
        private void UpdateOrthoSize()
        {
            // orthographicSize is half the view height: 32 tiles divided by an aspect of 16/9
            // gives 18, and half of that is 9.
            _mainCam.orthographicSize = ((GetTilesPerWidth() / _mainCam.aspect) / 2);
            _width = GetTilesPerWidth() / 2;
            _height = ((GetTilesPerWidth() / _mainCam.aspect) / 2);
        }

        private Vector3 SnapToPixel(Vector3 position)
        {
            // Ceil rounds up to the next 1/64 of a tile: 10.01 × 64 = 640.64, which becomes 641,
            // and 641/64 is 10.015625.
            float pixelX = Mathf.Ceil(PixelsPerTile * position.x);
            float pixelY = Mathf.Ceil(PixelsPerTile * position.y);
            return new Vector3(pixelX / PixelsPerTile, pixelY / PixelsPerTile, this.transform.position.z);

        }

        public void Update()
        {
            UpdateOrthoSize();

            if (this._moveSmoothly)
            {
                ActualPosition = Vector3.Lerp(ActualPosition, TargetPosition, Time.deltaTime * _moveSmooth);
            }
            else
            {
                ActualPosition = TargetPosition;
            }

            Vector3 delta = Vector3.zero;

            // While the middle button is held, delta is the shift from last frame's world point to
            // the current one, so the map follows the cursor. Edge scrolling and keys are ignored
            // during the drag.
            if (Input.GetMouseButton(2))
            {
                delta =_lockPosition - _mainCam.ScreenToWorldPoint(Input.mousePosition);
            }
            else
            {
                // Using else-if means only one horizontal edge counts at a time. Unscaled time
                // keeps scrolling working when the time scale is 0.
                if (Input.mousePosition.x > (Screen.width - EditorCamera.MouseEdgeBorder))
                {
                    delta += new Vector3(ScrollSpeed * Time.unscaledDeltaTime, 0, 0);
                }
                else if (Input.mousePosition.x < EditorCamera.MouseEdgeBorder)
                {
                    delta -= new Vector3(ScrollSpeed * Time.unscaledDeltaTime, 0, 0);
                }

                if (Input.mousePosition.y > (Screen.height - EditorCamera.MouseEdgeBorder))
                {
                    delta += new Vector3(0, ScrollSpeed * Time.unscaledDeltaTime, 0);
                }
                else if (Input.mousePosition.y < EditorCamera.MouseEdgeBorder)
                {
                    delta -= new Vector3(0, ScrollSpeed * Time.unscaledDeltaTime, 0);
                }
                
                // Each key pair gives -1, 0 or +1 per axis. The arrow keys and WASD add together,
                // so holding both sets doubles the speed.
                delta += new Vector3((Convert.ToInt32(Input.GetKey(KeyCode.RightArrow)) - Convert.ToInt32(Input.GetKey(KeyCode.LeftArrow))) * ScrollSpeed * Time.unscaledDeltaTime, (Convert.ToInt32(Input.GetKey(KeyCode.UpArrow)) - Convert.ToInt32(Input.GetKey(KeyCode.DownArrow))) * ScrollSpeed * Time.unscaledDeltaTime, 0);
                delta += new Vector3((Convert.ToInt32(Input.GetKey(KeyCode.D)) - Convert.ToInt32(Input.GetKey(KeyCode.A))) * ScrollSpeed * Time.unscaledDeltaTime, (Convert.ToInt32(Input.GetKey(KeyCode.W)) - Convert.ToInt32(Input.GetKey(KeyCode.S))) * ScrollSpeed * Time.unscaledDeltaTime, 0);
            }


            // Any manual input turns smooth movement off, so the camera goes straight to the
            // target from then on.
            if (delta != Vector3.zero)
                ResetAutoCamera();

            // Assigning through the setter clamps the sum.
            this.TargetPosition += delta;
            PerfectPosition = ActualPosition;

            // Recorded after the move so the next frame's drag delta is measured from where the
            // camera now shows the cursor.
            this._lockPosition = _mainCam.ScreenToWorldPoint(Input.mousePosition);
            
            _handleMenu();

        }

        private void _handleMenu()
        {
        }

        public Vector3 Restrain(Vector3 position)
        {
            // z is kept from the transform, so only x and y are clamped.
            return new Vector3(
                Mathf.Clamp(position.x, _width * _allowOffboundsMapRatio,  Map.Default.Columns - _width * _allowOffboundsMapRatio),
                Mathf.Clamp(position.y, _height * _allowOffboundsMapRatio, Map.Default.Rows - _height * _allowOffboundsMapRatio),
                this.transform.position.z
            );
        }

        public void ResetAutoCamera()
        {
            this._moveSmoothly = false;
        }

        /// <summary>
        /// With immediatelly set, the actual, target and transform positions all jump at once.
        /// Otherwise only the target changes and Update moves the camera there.
        /// </summary>
        public void SetOnPosition(Vector3 position, bool immediatelly = false)
        {
            if (immediatelly)
            {
                ActualPosition = position;
                TargetPosition = position;
                PerfectPosition = ActualPosition;
            }
            else
            {
                TargetPosition = position;
            }
        }

        public void SetOnRelativePosition(Vector2 position)
        {
            this.ResetAutoCamera();
            // Relative coordinates from 0 to 1 are scaled to tiles: (0.5, 0.5) on a 100x80 map
            // gives (50, 40). The setters then clamp the result.
            float xPosition = position.x * Map.Default.Columns;
            float yPosition = position.y * Map.Default.Rows;

            Vector3 pos = this.transform.position;
            
            Vector3 p = new Vector3(xPosition,yPosition, pos.z);
            ActualPosition = p;
            TargetPosition = p;
            PerfectPosition = ActualPosition;
        }

        public Bounds OrthographicBounds()
        {
            // Uses the screen aspect rather than the camera aspect. The height is twice
            // orthographicSize and the centre is the snapped transform position.
            float screenAspect = (float) Screen.width / (float) Screen.height;
            float cameraHeight = _mainCam.orthographicSize * 2;
            Bounds bounds = new Bounds(
                PerfectPosition,
                new Vector3(cameraHeight * screenAspect, cameraHeight, 0));
            return bounds;

        }

        public void AdjustZoom(float value)
        {
            // The new factor takes effect on the next Update, when UpdateOrthoSize recomputes the
            // view size.
            _zoomFactor = Mathf.Clamp(_zoomFactor + value, 1f, 4f);
        }

    }
}
