/*
 * Builds the minimap in the overlay's lower left corner and wires it to the minimap camera. A 200
 * x 200 root with a raycast-target Image takes the pointer. MinimapPlacement centres that root on
 * MinimapRect at Start and forwards pointer down and drag to MiniMap. Inside a masked container,
 * the ground, render and fog layers and the camera frame stack in that order, and none of them
 * takes the pointer. Two toggles switch the allied-colour and background modes, and a marker
 * prefab is handed to MiniMap.
 */
using Host.Configs;
using UI.BottomPanel.MiniMapPanel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>
    /// The minimap at the bottom left of the screen ("MiniMap", 200 x 200 px from (10, 10)): its layers, the
    /// camera's frame, the allied-colour and background toggles, the markers' prefab and the event-trigger entries
    /// (pointer down and drag); the overlay's canvas scaler it reads the screen ratio from; the minimap camera's control.
    /// </summary>
    public static partial class SkirmishMapScene
    {
        /// <summary>
        /// In screen pixels from the lower left corner: centre (110, 110), covering x and y 10 to
        /// 210.
        /// </summary>
        public static readonly Rect MinimapRect = new Rect(10f, 10f, 200f, 200f);

        static partial void MakeMinimap(GameObject overlay)
        {
            // The reference resolution is the screen size at build time; a later resize does not
            // update it.
            overlay.AddComponent<CanvasScaler>().referenceResolution = new Vector2(Screen.width, Screen.height);
            // The camera is looked up by object name. The scene must already hold an object named
            // MinimapCamera with a Camera component, or this line throws.
            var minimapCamera = GameObject.Find("MinimapCamera").GetComponent<Camera>();
            minimapCamera.gameObject.AddComponent<MinimapCameraControl>().Set("_camera", minimapCamera);

            var root = Ui("MiniMap", overlay.transform, 0f, 0f, MinimapRect.width, MinimapRect.height);
            root.AddComponent<Image>();
            root.AddComponent<MinimapPlacement>();
            var container = Ui("Container", root.transform, 0f, 0f, MinimapRect.width, MinimapRect.height);
            var minimap = root.AddComponent<MiniMap>();
            // The container's RectMask2D clips the layers and the camera frame to the 200 x 200
            // square.
            Set(minimap, "_mask", container.AddComponent<RectMask2D>());
            Set(minimap, "_containerRect", (RectTransform)container.transform);
            // Sibling order sets drawing order: ground first, then render, then fog, with the
            // camera frame created last and drawn on top.
            Set(minimap, "_groundLayer", Layer("Ground", container.transform));
            Set(minimap, "_renderLayer", Layer("Render", container.transform));
            Set(minimap, "_fogLayer", Layer("Fog", container.transform));
            var frame = Ui("CameraFrame", container.transform);
            frame.AddComponent<Image>().raycastTarget = false;
            Set(minimap, "_cameraRect", (RectTransform)frame.transform);
            Set(minimap, "_coloredModeImage", Image("ColoredMode", root.transform, 110f, 80f, 20f, 20f));
            Set(minimap, "_backgroundModeImage", Image("BackgroundMode", root.transform, 110f, 50f, 20f, 20f));
            // The two switches beside them: allied colours (off) and the ground background (on).
            var allied = Toggle("AlliedModeToggle", root.transform, 135f, 80f);
            // Each toggle's starting state is set before its listener is attached, so building the
            // toggles sends no change to the MiniMap.
            allied.isOn = false;
            allied.onValueChanged.AddListener(minimap.OnAlliedModeChange);
            var background = Toggle("BackgroundModeToggle", root.transform, 135f, 50f);
            background.isOn = true;
            background.onValueChanged.AddListener(minimap.OnBacgroundModeChange);
            Set(minimap, "_minimapMarkerPrefab", GameObject.CreatePrefab("MiniMapMarker", prefab =>
            {
                var rect = prefab.AddComponent<RectTransform>();
                rect.sizeDelta = new Vector2(20f, 20f);
                var marker = prefab.AddComponent<MiniMapMarker>();
                Set(marker, "_rectTransform", rect);
                // The 20 px circle and the 10 px icon share one centre and take no pointer events.
                marker.Circle = (RectTransform)Image("Circle", prefab.transform, 0f, 0f, 20f, 20f).transform;
                marker.Icon = (RectTransform)Image("Icon", prefab.transform, 0f, 0f, 10f, 10f).transform;
                marker.Circle.GetComponent<Image>().raycastTarget = false;
                marker.Icon.GetComponent<Image>().raycastTarget = false;
            }));
        }

        private static RawImage Layer(string name, Transform parent)
        {
            // Each layer is a RawImage the size of the minimap. With its raycast target off, the
            // pointer reaches the root's Image and MinimapPlacement.
            var layer = Ui(name, parent, 0f, 0f, MinimapRect.width, MinimapRect.height).AddComponent<RawImage>();
            layer.raycastTarget = false;
            return layer;
        }
    }

    /// <summary>Places the minimap at its screen rectangle, and its event-trigger entries: pointer down and drag.</summary>
    public class MinimapPlacement : MonoBehaviour, IPointerDownHandler, IDragHandler
    {
        private void Start()
        {
            var rect = SkirmishMapScene.MinimapRect;
            // The minimap's centre goes to (110, 110) on the screen, at z 0.
            transform.position = new Vector3(rect.center.x, rect.center.y, 0f);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Looked up per event, so the MiniMap must sit on this same object, as MakeMinimap
            // puts it.
            GetComponent<MiniMap>().OnPointerDown(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            GetComponent<MiniMap>().OnDrag(eventData);
        }
    }
}
