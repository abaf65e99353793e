/*
 * Turns left-mouse input into selection calls. A press starts a drag, holding updates a
 * world-space rectangle that is previewed and drawn with four line sprites, and the release
 * chooses between a point select, a same-type select across the camera view, or a box select on
 * SelectionManager. Hovering without a drag previews what is under the pointer, and while an
 * ability action is being set up only that hover preview runs; DoubleClickListener supplies the
 * double-click test used on release.
 */
using Abilities;
using Entities.Components;
using Services;
using UnityEngine;
using Utils;

namespace Control
{
    public class SelectionSquare : MonoBehaviour
    {
        [SerializeField]
        private Sprite _lineSprite;

        private Bounds _selectionBounds;
        
        private System.Collections.Generic.List<GameObject> _lines;

        private Vector2 _selectStartPos;
        private Vector2 _selectEndPos;
        
        /// <summary>
        /// Reports a second release within 0.35 s.
        /// </summary>
        private DoubleClickListener _dbl = new DoubleClickListener(0.35f);

        private bool _dragging;

        public void Awake()
        {
            _lines = new System.Collections.Generic.List<GameObject>();

            // Four lines, for the top, bottom, right and left edges in the order
            // UpdateBoundsMagnitude places them.
            for (int i = 0; i < 4; i++)
            {
                CreateLine();
            }

            _ensureSpriteRenderer();
        }

        /// <summary>
        /// Adds a renderer with the line sprite only when the object has none; an existing renderer
        /// is left unchanged.
        /// </summary>
        void _ensureSpriteRenderer()
        {
            if (GetComponent<SpriteRenderer>() != null)
                return;
            gameObject.AddComponent<SpriteRenderer>();
            GetComponent<SpriteRenderer>().sprite = _lineSprite;
            
            GetComponent<SpriteRenderer>().sortingLayerName = RenderingLayer.UI.SortingLayerName();
        }

        void CreateLine()
        {
            GameObject newLine = new GameObject();
            newLine.AddComponent<SpriteRenderer>();
            newLine.GetComponent<SpriteRenderer>().sprite = _lineSprite;
            newLine.GetComponent<SpriteRenderer>().color = new Color(0.0f, 1.0f, 0.0f, 1.0f);
            newLine.GetComponent<SpriteRenderer>().sortingLayerName = RenderingLayer.UI.SortingLayerName();
            
            newLine.transform.SetParent(transform);
            _lines.Add(newLine);
        }

        public void Update()
        {
            // While an ability action is being set up, clicks do not select: any drag is dropped
            // and the rectangle is hidden.
            if (AbilityGroupManager.Default.ActiveAbilityGroup != null && AbilityGroupManager.Default.ActiveAbilityGroup.IsActionSetup())
            {
                SelectionManager.Default.Preview(MainCamera.Default.Camera.ScreenToWorldPoint(Input.mousePosition));
                
                _selectionBounds = new Bounds();
                _dragging = false;
                UpdateBoundsMagnitude();

                return;
            }

            bool isDoubleClick = false;
            // IsDoubleClicked changes the listener's state, so it is read once per release and the
            // result is reused below.
            if (InputManager.GetMouseButtonUp(0, InputControlTaken.Game))
            {
                isDoubleClick = _dbl.IsDoubleClicked();
            }

            _selectEndPos = MainCamera.Default.Camera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1));

            // A release with no drag in progress, such as one whose press came during ability
            // setup, still selects at the pointer.
            if (InputManager.GetMouseButtonUp(0, InputControlTaken.Game) && !_dragging)
            {
                SelectionManager.Default.Select(MainCamera.Default.Camera.ScreenToWorldPoint(Input.mousePosition), new Bounds(), false);
            }
            
            // The press must pass the Game input check, while holding and releasing accept Any.
            if (InputManager.GetMouseButtonDown(0, InputControlTaken.Game))
            {
                _dragging = true;
                _selectStartPos = _selectEndPos;
            }
            else if (InputManager.GetMouseButton(0, InputControlTaken.Any) && _dragging)
            {
                // The rectangle is centered between the two corners, with each side at least 0.1:
                // dragging from (0,0) to (2,1) gives center (1,0.5) and size (2,1).
                _selectionBounds = new Bounds(
                    (_selectEndPos - _selectStartPos) * 0.5f + _selectStartPos,
                    new Vector2(
                        Mathf.Max(Mathf.Abs(_selectEndPos.x - _selectStartPos.x), 0.1f),
                        Mathf.Max(Mathf.Abs(_selectEndPos.y - _selectStartPos.y), 0.1f)
                    )
                );

                SelectionManager.Default.Preview(_selectionBounds);
            }
            else if (InputManager.GetMouseButtonUp(0, InputControlTaken.Any) && _dragging)
            {
                // A click that barely moved has size (0.1,0.1) and extents magnitude about 0.07,
                // so it is treated as a point click.
                if (_selectionBounds.extents.magnitude < 0.25f)
                {
                    // Control or a double click on a controllable selection selects every matching
                    // entity type across the camera view.
                    if ((InputManager.GetKey(KeyCode.LeftControl) || InputManager.GetKey(KeyCode.RightControl) || isDoubleClick) && SelectionManager.Default.CurrentSelection.HasControl)
                    {
                        SelectionManager.Default.Select(_selectEndPos, MainCamera.Default.OrthographicBounds(), true);
                    }
                    else
                    {
                        SelectionManager.Default.Select(_selectEndPos, new Bounds(), false);
                    }
                }
                else
                {
                    SelectionManager.Default.Select(_selectionBounds);
                }
                
                // Resetting the bounds lets UpdateBoundsMagnitude below hide the rectangle.
                _selectionBounds = new Bounds();
                _dragging = false;
            }
            else
            {
                SelectionManager.Default.Preview(MainCamera.Default.Camera.ScreenToWorldPoint(Input.mousePosition));
            }

            UpdateBoundsMagnitude();
        }

        /// <summary>
        /// Lines show only when the rectangle's diagonal exceeds 0.25, so the minimum 0.1 by 0.1
        /// box (diagonal about 0.14) stays hidden. Each line is scaled to 0.03125 thick and to its
        /// side's length.
        /// </summary>
        void UpdateBoundsMagnitude()
        {
            if (_selectionBounds.size.magnitude > 0.25f)
            {
                Vector3 extents = _selectionBounds.extents;

                ActivateLines();
                _lines[0].transform.position = _selectionBounds.center + new Vector3(0, extents.y, 0);
                _lines[0].transform.localScale = new Vector3(_selectionBounds.size.x, 0.03125f, 0.0f);
                _lines[1].transform.position = _selectionBounds.center - new Vector3(0, extents.y, 0);
                _lines[1].transform.localScale = new Vector3(_selectionBounds.size.x, 0.03125f, 0.0f);
                _lines[2].transform.position = _selectionBounds.center + new Vector3(extents.x, 0, 0);
                _lines[2].transform.localScale = new Vector3(0.03125f, _selectionBounds.size.y, 0.0f);
                _lines[3].transform.position = _selectionBounds.center - new Vector3(extents.x, 0, 0);
                _lines[3].transform.localScale = new Vector3(0.03125f, _selectionBounds.size.y, 0.0f);
            }
            else
            {
                DeactivateLines();
            }
        }

        void ActivateLines()
        {
            foreach (GameObject line in _lines)
            {
                line.SetActive(true);
            }
        }

        void DeactivateLines()
        {
            foreach (GameObject line in _lines)
            {
                line.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Reports a double click when two calls arrive within _delay seconds of each other; the
    /// default delay is 0.25 s.
    /// </summary>
    class DoubleClickListener
    { 
        private bool _firstClick;
        private float _runningTimerSecond;
        private readonly float _delay = 0.25f;

        public DoubleClickListener() {}

        public DoubleClickListener(float delay)
        {
            _delay = delay;
        }

        /// <summary>
        /// The first call records Time.time and returns false, and a second call within the delay
        /// returns true and clears the state, so a third click starts over. With a delay of 0.35,
        /// calls at 1.0 and 1.2 s give true, while calls at 1.0 and 1.5 s restart the timer at 1.5.
        /// </summary>
        public bool IsDoubleClicked()
        {
            if (_firstClick)
            {
                if (Time.time - _runningTimerSecond > _delay)
                {
                    _firstClick = false;
                }
            }

            if (!_firstClick)
            {
                _firstClick = true;
                _runningTimerSecond = Time.time;
            } 
            else 
            {
                _firstClick = false;
                return true;
            }

            return false;
        }
    }
}
