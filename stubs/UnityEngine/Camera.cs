// Stand-in for the Unity engine: UnityEngine.Camera; renders nothing, maps screen, viewport and world points as the engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        private float _aspect = -1f;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }

        /// <summary>The viewport rectangle, in 0..1 of the screen or target texture.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        private float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public Rect pixelRect
        {
            get { return new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight); }
            set { rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight); }
        }

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        public float aspect
        {
            get { return _aspect > 0f ? _aspect : (pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f); }
            set { _aspect = value; }
        }

        public void ResetAspect()
        {
            _aspect = -1f;
        }

        /// <summary>The first enabled camera tagged MainCamera on an active GameObject.</summary>
        public static Camera main
        {
            get
            {
                foreach (var found in EnumerateObjects(typeof(Camera), false))
                {
                    var camera = (Camera)found;
                    if (camera.enabled && camera.CompareTag("MainCamera")) return camera;
                }

                return null;
            }
        }

        /// <summary>
        /// Always null in this stub, since nothing renders; in Unity it is the camera rendering at
        /// that moment.
        /// </summary>
        public static Camera current => null;

        public static Camera[] allCameras
        {
            get
            {
                var result = new List<Camera>();
                foreach (var found in EnumerateObjects(typeof(Camera), false))
                {
                    if (((Camera)found).enabled) result.Add((Camera)found);
                }

                return result.ToArray();
            }
        }

        public static int allCamerasCount => allCameras.Length;

        // Half the size of the view at the given distance in front of the camera.
        private Vector2 HalfExtents(float distance)
        {
            var halfHeight = orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var half = HalfExtents(position.z);
            var local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = HalfExtents(local.z);
            var x = half.x != 0f ? local.x / half.x : 0f;
            var y = half.y != 0f ? local.y / half.y : 0f;
            return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var pixels = pixelRect;
            return new Vector3((position.x - pixels.x) / pixels.width, (position.y - pixels.y) / pixels.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var pixels = pixelRect;
            return new Vector3(pixels.x + position.x * pixels.width, pixels.y + position.y * pixels.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 position)
        {
            if (orthographic)
            {
                return new Ray(ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.forward);
            }

            // The perspective ray here starts at the camera's position, while Unity's
            // ScreenPointToRay and ViewportPointToRay start the ray on the near clip plane, with
            // the same direction.
            var origin = transform.position;
            return new Ray(origin, ViewportToWorldPoint(new Vector3(position.x, position.y, 1f)) - origin);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        // Nothing is drawn.
        public void Render()
        {
        }
    }
}
