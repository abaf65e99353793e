// Stand-in for the Unity engine: UnityEngine.EventSystems.EventSystem. RaycastAll is a real UI hit
// test over the scene's Graphics; the Simulate* helpers (not engine members) let a host program
// deliver pointer input at a screen point to the topmost hit, as the engine's input module would.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem _current;

        private GameObject _selected;
        private bool _selectionGuard;

        // Pointer state kept between Simulate* calls (one pointer, the mouse).
        private static GameObject _hovered;
        private static GameObject _lastClicked;
        private static float _lastClickTime;
        private static int _lastClickCount;
        private static readonly Dictionary<PointerEventData.InputButton, PointerEventData> Pressed =
            new Dictionary<PointerEventData.InputButton, PointerEventData>();

        /// <summary>
        /// When unset, this is found by a scene search, and it is cleared when that EventSystem is
        /// disabled; Unity instead keeps a list of enabled EventSystems and returns the first, so
        /// another enabled one takes over at once.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                if (_current == null)
                {
                    _current = FindObjectOfType<EventSystem>();
                }

                return _current;
            }
            set => _current = value;
        }

        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        public GameObject firstSelectedGameObject { get; set; }
        public bool alreadySelecting => _selectionGuard;
        /// <summary>
        /// Always true here, while Unity tracks whether the application has focus.
        /// </summary>
        public bool isFocused => true;

        public GameObject currentSelectedGameObject => _selected != null ? _selected : null;

        protected override void OnEnable()
        {
            if (_current == null)
            {
                _current = this;
            }
        }

        protected override void OnDisable()
        {
            if (_current == this)
            {
                _current = null;
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }

            _selectionGuard = true;
            try
            {
                if (selected == _selected)
                {
                    return;
                }

                ExecuteEvents.Execute(_selected, pointer, ExecuteEvents.deselectHandler);
                _selected = selected;
                ExecuteEvents.Execute(_selected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                _selectionGuard = false;
            }
        }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);

        /// <summary>
        /// The pointer id is ignored and the current mouse position is hit-tested afresh; Unity
        /// asks the current input module whether that pointer's last event was over an object.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            var position = Input.mousePosition;
            return HitTest(new Vector2(position.x, position.y)).Count > 0;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // One built-in UI hit test stands in for every raycaster; Unity runs all enabled
            // BaseRaycasters, physics ones included, and merges their sorted results.
            raycastResults.Clear();
            raycastResults.AddRange(HitTest(eventData.position));
        }

        public override string ToString() => "EventSystem, selected: " + currentSelectedGameObject;

        /// <summary>
        /// The UI hit test: active, enabled Graphics with raycastTarget whose screen rectangle holds the
        /// point (and that no disabled canvas, blocking CanvasGroup or RectMask2D hides), topmost first.
        /// </summary>
        public static List<RaycastResult> HitTest(Vector2 screenPosition)
        {
            var hits = new List<(Graphic graphic, int order, int[] path)>();
            foreach (var graphic in FindObjectsOfType<Graphic>())
            {
                if (graphic == null || !graphic.isActiveAndEnabled || !graphic.raycastTarget)
                {
                    continue;
                }

                var canvas = graphic.canvas;
                if (canvas != null && !canvas.isActiveAndEnabled)
                {
                    continue;
                }

                // Only CanvasGroup and RectMask2D can reject a hit here; Unity's Graphic.Raycast
                // also asks every ICanvasRaycastFilter, such as an Image's alpha threshold or a
                // Mask.
                if (!ContainsScreenPoint(graphic.rectTransform, canvas, screenPosition) || !PassesFilters(graphic, screenPosition))
                {
                    continue;
                }

                hits.Add((graphic, canvas != null ? canvas.SortingRoot.sortingOrder : 0, HierarchyPath(graphic.transform)));
            }

            // Sorting layer is not compared, only the root canvas sorting order and then the
            // hierarchy path; Unity ranks hits from different canvases by sorting layer before
            // sorting order.
            hits.Sort((a, b) =>
            {
                if (a.order != b.order)
                {
                    return b.order.CompareTo(a.order);
                }

                return -ComparePaths(a.path, b.path);
            });

            var results = new List<RaycastResult>();
            for (var i = 0; i < hits.Count; i++)
            {
                var graphic = hits[i].graphic;
                // Every result has a null module and zero distance, where Unity fills in the
                // raycaster that found it.
                results.Add(new RaycastResult
                {
                    gameObject = graphic.gameObject,
                    distance = 0f,
                    index = i,
                    depth = hits.Count - i,
                    sortingLayer = graphic.canvas != null ? graphic.canvas.sortingLayerID : 0,
                    sortingOrder = hits[i].order,
                    worldPosition = graphic.transform.position,
                    worldNormal = new Vector3(0f, 0f, -1f),
                    screenPosition = screenPosition
                });
            }

            return results;
        }

        internal static bool ContainsScreenPoint(RectTransform rectTransform, Canvas canvas, Vector2 screenPosition)
        {
            if (rectTransform == null)
            {
                return false;
            }

            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            Camera camera = null;
            if (canvas != null)
            {
                var root = canvas.rootCanvas;
                if (root.renderMode == RenderMode.ScreenSpaceCamera)
                {
                    camera = root.worldCamera;
                }
                else if (root.renderMode == RenderMode.WorldSpace)
                {
                    camera = root.worldCamera != null ? root.worldCamera : Camera.main;
                }
            }

            // The point is tested against the axis-aligned bounds of the four projected corners,
            // so a rotated rect is hit anywhere in its bounding box; Unity's
            // RectangleContainsScreenPoint tests the rect itself.
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            foreach (var corner in corners)
            {
                var point = camera != null ? camera.WorldToScreenPoint(corner) : corner;
                xMin = Math.Min(xMin, point.x);
                yMin = Math.Min(yMin, point.y);
                xMax = Math.Max(xMax, point.x);
                yMax = Math.Max(yMax, point.y);
            }

            return screenPosition.x >= xMin && screenPosition.x <= xMax && screenPosition.y >= yMin && screenPosition.y <= yMax;
        }

        // CanvasGroups that block raycasts and RectMask2D clipping, up the parents.
        private static bool PassesFilters(Graphic graphic, Vector2 screenPosition)
        {
            var t = graphic.transform;
            var ignoreGroups = false;
            // Every parent up to the root is visited; Unity's Graphic.Raycast stops climbing at a
            // canvas that overrides sorting.
            while (t != null)
            {
                foreach (var component in t.GetComponents<Component>())
                {
                    if (component is CanvasGroup group && !ignoreGroups && group.enabled)
                    {
                        if (!group.blocksRaycasts)
                        {
                            return false;
                        }

                        ignoreGroups = group.ignoreParentGroups;
                    }
                    else if (component is RectMask2D mask && mask.isActiveAndEnabled && t != graphic.transform)
                    {
                        var canvas = mask.GetComponentInParent<Canvas>();
                        if (!ContainsScreenPoint(mask.rectTransform, canvas, screenPosition))
                        {
                            return false;
                        }
                    }
                }

                t = t.parent;
            }

            return true;
        }

        private static int[] HierarchyPath(Transform transform)
        {
            var path = new List<int>();
            for (var t = transform; t != null; t = t.parent)
            {
                path.Add(t.GetSiblingIndex());
            }

            path.Reverse();
            return path.ToArray();
        }

        // Draw order: a parent is drawn before its children, siblings in index order.
        private static int ComparePaths(int[] a, int[] b)
        {
            for (var i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }

            return a.Length.CompareTo(b.Length);
        }

        // ---- Host helpers (not engine members) ----

        /// <summary>The topmost UI object at the screen point, or null.</summary>
        public static GameObject SimulateRaycast(Vector2 screenPosition)
        {
            var hits = HitTest(screenPosition);
            return hits.Count > 0 ? hits[0].gameObject : null;
        }

        /// <summary>Moves the pointer: sends exit and enter events as the hovered object changes. Returns the new hovered object.</summary>
        public static GameObject SimulatePointerMove(Vector2 screenPosition)
        {
            var hits = HitTest(screenPosition);
            var target = hits.Count > 0 ? hits[0].gameObject : null;
            var data = NewPointerData(screenPosition, PointerEventData.InputButton.Left, hits);
            HandleEnterExit(data, target);
            foreach (var pressed in Pressed.Values)
            {
                pressed.delta = screenPosition - pressed.position;
                pressed.position = screenPosition;
                pressed.pointerCurrentRaycast = data.pointerCurrentRaycast;
                if (pressed.pointerDrag != null)
                {
                    // Dragging starts on the first move after a press, with no check of
                    // pixelDragThreshold or useDragThreshold, unlike Unity's input module, which
                    // waits until the pointer has moved past the threshold.
                    if (!pressed.dragging)
                    {
                        ExecuteEvents.Execute(pressed.pointerDrag, pressed, ExecuteEvents.beginDragHandler);
                        pressed.dragging = true;
                        pressed.eligibleForClick = false;
                    }

                    ExecuteEvents.Execute(pressed.pointerDrag, pressed, ExecuteEvents.dragHandler);
                }
            }

            return target;
        }

        /// <summary>Presses a button at the screen point. Returns the object that took the press, or null.</summary>
        public static GameObject SimulatePointerDown(Vector2 screenPosition, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            var hits = HitTest(screenPosition);
            var target = hits.Count > 0 ? hits[0].gameObject : null;
            var data = NewPointerData(screenPosition, button, hits);
            HandleEnterExit(data, target);
            return Press(data, target);
        }

        /// <summary>Releases a button at the screen point: sends up, then click (if released over the pressed object), drop and end-drag.
        /// Returns the object that received the click, or null.</summary>
        public static GameObject SimulatePointerUp(Vector2 screenPosition, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            var hits = HitTest(screenPosition);
            var target = hits.Count > 0 ? hits[0].gameObject : null;
            if (!Pressed.TryGetValue(button, out var data))
            {
                data = NewPointerData(screenPosition, button, hits);
            }

            data.delta = screenPosition - data.position;
            data.position = screenPosition;
            data.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : default;
            return Release(data, target, button);
        }

        /// <summary>Moves to the point and clicks there (down then up). Returns the object that received the click, or null.</summary>
        public static GameObject SimulatePointerClick(Vector2 screenPosition, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            SimulatePointerMove(screenPosition);
            SimulatePointerDown(screenPosition, button);
            return SimulatePointerUp(screenPosition, button);
        }

        /// <summary>Presses at from, drags to to in the given number of steps and releases there.</summary>
        public static void SimulateDrag(Vector2 from, Vector2 to, int steps = 4, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            SimulatePointerMove(from);
            SimulatePointerDown(from, button);
            steps = Math.Max(1, steps);
            for (var i = 1; i <= steps; i++)
            {
                SimulatePointerMove(Vector2.Lerp(from, to, (float)i / steps));
            }

            SimulatePointerUp(to, button);
        }

        /// <summary>Sends a scroll to the topmost handler at the point. Returns the object that handled it, or null.</summary>
        public static GameObject SimulateScroll(Vector2 screenPosition, Vector2 scrollDelta)
        {
            var hits = HitTest(screenPosition);
            var target = hits.Count > 0 ? hits[0].gameObject : null;
            var data = NewPointerData(screenPosition, PointerEventData.InputButton.Left, hits);
            data.scrollDelta = scrollDelta;
            return ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.scrollHandler);
        }

        /// <summary>Clicks the given object directly (down, up, click up its parents), without a hit test.
        /// Returns the object that received the click, or null.</summary>
        public static GameObject SimulateClickOn(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (target == null)
            {
                return null;
            }

            var position = Vector2.zero;
            var rectTransform = target.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                var corners = new Vector3[4];
                rectTransform.GetWorldCorners(corners);
                position = new Vector2((corners[0].x + corners[2].x) / 2f, (corners[0].y + corners[2].y) / 2f);
            }

            var hit = new RaycastResult { gameObject = target, screenPosition = position };
            var data = NewPointerData(position, button, new List<RaycastResult> { hit });
            HandleEnterExit(data, target);
            Press(data, target);
            return Release(data, target, button);
        }

        /// <summary>Sends a submit (Enter key) to the selected object. Returns it if it handled the submit.</summary>
        public static GameObject SimulateSubmit()
        {
            var system = current;
            var selected = system != null ? system.currentSelectedGameObject : null;
            var data = new BaseEventData(system);
            return ExecuteEvents.Execute(selected, data, ExecuteEvents.submitHandler) ? selected : null;
        }

        /// <summary>Forgets the pointer state kept between Simulate* calls (e.g. after a scene load).</summary>
        public static void ResetSimulatedPointer()
        {
            _hovered = null;
            _lastClicked = null;
            Pressed.Clear();
        }

        private static PointerEventData NewPointerData(Vector2 position, PointerEventData.InputButton button, List<RaycastResult> hits)
        {
            return new PointerEventData(current)
            {
                position = position,
                button = button,
                pointerId = -1 - (int)button,
                pointerCurrentRaycast = hits.Count > 0 ? hits[0] : default
            };
        }

        private static GameObject Press(PointerEventData data, GameObject target)
        {
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.useDragThreshold = true;
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;

            var system = current;
            if (system != null && ExecuteEvents.GetEventHandler<ISelectHandler>(target) != system.currentSelectedGameObject)
            {
                system.SetSelectedGameObject(null, data);
            }

            var pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            if (pressed == null)
            {
                pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            }

            // A second press on the same object soon after the last click counts as a double click.
            var time = Time.unscaledTime;
            data.clickCount = pressed != null && pressed == _lastClicked && time - _lastClickTime < 0.3f ? _lastClickCount + 1 : 1;
            data.clickTime = time;
            data.pointerPress = pressed;
            data.rawPointerPress = target;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            if (data.pointerDrag != null)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            }

            Pressed[data.button] = data;
            return pressed;
        }

        private static GameObject Release(PointerEventData data, GameObject target, PointerEventData.InputButton button)
        {
            GameObject clicked = null;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                clicked = data.pointerPress;
                _lastClicked = clicked;
                _lastClickTime = data.clickTime;
                _lastClickCount = data.clickCount;
            }
            else if (data.pointerDrag != null && data.dragging)
            {
                ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.dropHandler);
            }

            if (data.pointerDrag != null && data.dragging)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            }

            data.eligibleForClick = false;
            data.dragging = false;
            data.pointerDrag = null;
            data.rawPointerPress = null;
            data.pointerPress = null;
            Pressed.Remove(button);
            return clicked;
        }

        // Exit goes to the old hovered object and its parents up to the common parent; enter to the new one likewise.
        private static void HandleEnterExit(PointerEventData data, GameObject newEnter)
        {
            if (_hovered == newEnter && (newEnter != null || ReferenceEquals(_hovered, null)))
            {
                data.pointerEnter = newEnter;
                return;
            }

            var common = FindCommonRoot(_hovered, newEnter);
            if (_hovered != null)
            {
                for (var t = _hovered.transform; t != null && t != common; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                }
            }

            _hovered = newEnter;
            data.pointerEnter = newEnter;
            if (newEnter != null)
            {
                for (var t = newEnter.transform; t != null && t != common; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                    data.hovered.Add(t.gameObject);
                }
            }
        }

        private static Transform FindCommonRoot(GameObject a, GameObject b)
        {
            if (a == null || b == null)
            {
                return null;
            }

            for (var ta = a.transform; ta != null; ta = ta.parent)
            {
                for (var tb = b.transform; tb != null; tb = tb.parent)
                {
                    if (ta == tb)
                    {
                        return ta;
                    }
                }
            }

            return null;
        }
    }
}
