using JetBrains.Annotations;
using MapEditor;
using Maps;
using Services;
using UI;
using UnityEngine;
using Configuration;
using Entities;
using Utils;

/// <summary>
/// Camera controller. Each frame it resolves follow, fly-over and smoothing into ActualPosition,
/// adds drag, edge and key movement to TargetPosition, then writes a pixel-snapped transform.
/// </summary>
public class MainCamera : MonoBehaviour
{
    [SerializeField]
    private BuildConfig _buildConfig;
    [SerializeField]
    private Camera _mainCam;
    [SerializeField]
    private bool _moveSmoothly;
    [SerializeField]
    private bool _lockMovement;
    [SerializeField]
    private Entity _followingEntity;

    private const float PixelsPerTile = 64f;

    //how close does mouse needs to be to the edge of the window for an automatic move. Mouse is in screen space.
    private const float MouseEdgeBorder = 10f;
    
    [SerializeField]
    private float _allowOffboundsMapRatio = 1.3f;
    private float _moveSmooth = 10f;

    [SerializeField]
    private Vector3 _actualPosition; //position we actually rendered this frame. This might be different from target position because we lerp smoothly.
    [SerializeField]
    private Vector3 _targetPosition; //position we want to get to.

    private float _width;
    private float _height;
    private bool _flyOver;

    private Vector3 _lockPosition; //store world position of the mouse for middle button drag

    private static MainCamera _default;
    
    public Camera Camera => _mainCam;
    
    //in world coordinates
    protected Vector3 PerfectPosition {
        get => transform.position;
        // Every write snaps, so transform.position is always on the 1/64-tile grid even when
        // ActualPosition is not.
        set => transform.position = SnapToPixel(value);
    }

    protected Vector3 ActualPosition
    {
        get => _actualPosition;
        // Both positions clamp on every write, so any value assigned here may differ from what was
        // read back.
        set => _actualPosition = Restrain(value);
    }

    protected Vector3 TargetPosition
    {
        get => _targetPosition;
        set => _targetPosition = Restrain(value);
    }

    public static MainCamera Default
    {
        get
        {
            if (!_default)
            {
                _default = FindObjectOfType<MainCamera>();
            }

            return _default;
        }
    }

    public void Awake()
    {
        _default = this;
        // A serialized non-zero ActualPosition wins over the scene placement; zero means "not set"
        // and falls back to the camera transform.
        if (ActualPosition != Vector3.zero)
        {
            SetOnPosition(ActualPosition, true);
        }
        else
        {
            SetOnPosition(_mainCam.transform.position, true);   
        }
    }
    
    private void OnDestroy()
    {
        _default = null;
    }

    public void Start()
    {
        // Overwrites the value Awake set with the snapped transform position, so the smoothing
        // starts from what is actually rendered.
        _actualPosition = transform.position;
        UpdateOrthoSize();
        UpdateTimeScale();
    }

    private void UpdateTimeScale()
    {
        Time.timeScale = SettingsManager.Default.GameSpeed;
    }

    //zoom
    public float GetTilesPerWidth()
    {
        return SettingsManager.Default.ViewSize;  //total number of tiles on horizontal axis
    }

    public float GetTilesPerHeight()
    {
        // Vertical tiles follow from the screen aspect, minus the part hidden by the bottom panel.
        // Example: 1920x1080 with 20 tiles wide gives 11.25 tiles before the panel offset.
        return (float)Screen.height / (float)Screen.width * GetTilesPerWidth() - GetTilesPerHeightOffset(); //total number of tiles on vertical axis
    }

    public float GetTilesPerHeightOffset()
    {
        // The panel's share of screen height times the visible tile height. A 216 px panel on 1080
        // px with 11.25 tiles tall hides 2.25 tiles.
        return UI.UIOverlay.Default.GetBottomPanelHeight() / Screen.height * ((float) Screen.height / (float) Screen.width) * GetTilesPerWidth();
    }

    public void AnimateToPosition(Vector2 postiton)
    {
        // Writes the field directly, so this target skips Restrain until the next clamped write.
        _targetPosition = postiton;
    }

    public void ShowMarkerOnCurrentMousePosition(Color color)
    {
        var mouseInWorldCoordinates = _mainCam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1f));
        MarkerPool.Default.ShowMarker(color, mouseInWorldCoordinates);
    }

    private void UpdateOrthoSize()
    {
        // Half of the visible height in tiles. For 20 tiles wide at 16:9 the size is 5.625.
        _mainCam.orthographicSize = GetTilesPerWidth() / _mainCam.aspect / 2;
        _width = GetTilesPerWidth() / 2;
        // _width and _height are half-extents that Restrain uses, so they must be updated before
        // any clamping.
        _height = (GetTilesPerWidth() / _mainCam.aspect) / 2;
    }

    private Vector3 SnapToPixel(Vector3 position)
    {
        //pixels per tile number defines game's pixelation (it will try to snap camera to the sprite's pixels, thus blurring the screen)
        var x = Mathf.Ceil(PixelsPerTile * position.x);
        var y = Mathf.Ceil(PixelsPerTile * position.y);
        

        // Keeps the current z, because only x and y are grid-snapped.
        position = new Vector3(x / PixelsPerTile, y / PixelsPerTile, transform.position.z); 
        return position;
    }

    public void FlyOver(Vector2 @from, Vector2 to, float time)
    {
        _moveSmoothly = true;
        _flyOver = true;
        
        // The start is set immediately and the destination smoothly, so the camera travels from
        // from to to.
        SetOnPosition(@from, true);
        SetOnPosition(to);
        
        // Constant speed in units per second, so the trip takes about time seconds. A distance of
        // 10 over 2 s gives 5. A zero time divides by zero.
        _moveSmooth = (@from - to).magnitude / time;
    }

    public void Update()
    {
        // Recomputed every frame so that changes to the view size or the window apply without any
        // event.
        UpdateOrthoSize();

        if (!InputManager.InputBlocked)
        {
            // Only positive key axes cancel auto-camera here; the movement check below also
            // catches negative ones.
            if (Input.GetAxis("Horizontal") > 0f || Input.GetAxis("Vertical") > 0f)
            {
                ResetAutoCamera();
            }
        }

        if (_followingEntity != null)
        {
            // A follow target that has died or become inactive is dropped before it is read below.
            if (!_followingEntity.IsAlive || !_followingEntity.Active)
            {
                _followingEntity = null;
            }
        }

        if (_followingEntity != null)
        {
            // Aims two tiles below the unit, so the unit sits above the screen centre.
            TargetPosition = _followingEntity.transform.position - new Vector3(0, 2, 0);
        }

        if (_moveSmoothly)
        {
            if (_flyOver)
            {
                var pos = Vector2.MoveTowards(ActualPosition, TargetPosition, _moveSmooth * Time.deltaTime);
                // MoveTowards returns a Vector2, so z is restored explicitly before the clamp
                // replaces it with the transform's z.
                ActualPosition = new Vector3(pos.x, pos.y, -10f); 

                // The fly-over ends once within 0.01 units of the target. If the target is clamped
                // and cannot be reached, the flight continues.
                if ((ActualPosition - TargetPosition).magnitude < 0.01f)
                {
                    ResetAutoCamera();
                }
            }
            else
            {
                // Exponential easing. Its speed depends on _moveSmooth, which a fly-over leaves at
                // the value it computed.
                ActualPosition = Vector3.Lerp(ActualPosition, TargetPosition, Time.deltaTime * _moveSmooth);   
            }
        }
        else
        {
            ActualPosition = TargetPosition;
        }

        if (!InputManager.InputBlocked && !_lockMovement)
        {
            //check situation when camera moves automatically

            Vector3 movement = Vector3.zero;
            if (Input.GetMouseButton(2))
            {
                //middle mouse button drag, not moving in FixedUpdate so this is not affected by frame rate
                movement = _lockPosition - _mainCam.ScreenToWorldPoint(Input.mousePosition);
            }
            else
            {
                //edge scrolling, check unityeditor definition, disable in editor
                if (!Application.isEditor)
                {
                    if (Input.mousePosition.x > Screen.width - MouseEdgeBorder)
                    {
                        movement += new Vector3(
                            SettingsManager.Default.CustomizedScrollSpeed * Time.unscaledDeltaTime,
                            0f, 0f);
                    }
                    else if (Input.mousePosition.x < MouseEdgeBorder)
                    {
                        movement -= new Vector3(
                            SettingsManager.Default.CustomizedScrollSpeed * Time.unscaledDeltaTime, 0f, 0f);
                    }

                    if (Input.mousePosition.y > Screen.height - MouseEdgeBorder)
                    {
                        movement += new Vector3(0f,
                            SettingsManager.Default.CustomizedScrollSpeed * Time.unscaledDeltaTime, 0f);
                    }
                    else if (Input.mousePosition.y < MouseEdgeBorder)
                    {
                        movement -= new Vector3(0f,
                            SettingsManager.Default.CustomizedScrollSpeed * Time.unscaledDeltaTime, 0f);
                    }
                }

                //also allow keyboards movement, unaffected by edge detection

                movement += new Vector3(
                    Input.GetAxis("Horizontal") * SettingsManager.Default.CustomizedScrollSpeed *
                    Time.unscaledDeltaTime,
                    Input.GetAxis("Vertical") * SettingsManager.Default.CustomizedScrollSpeed * Time.unscaledDeltaTime,
                    0f);
            }

            if (movement != Vector3.zero)
            {
                // Any manual movement cancels following and fly-over.
                ResetAutoCamera();
            }

            TargetPosition += movement;
        }

        PerfectPosition = ActualPosition;

        // Must come after the transform update so that the next frame's drag compares against the
        // moved camera.
        _lockPosition = _mainCam.ScreenToWorldPoint(Input.mousePosition);
        
        _handleMenu();
    }

    private void _handleMenu()
    {
        // Escape only closes an open menu. It opens only through F10.
        if (Input.GetKeyUp(KeyCode.F10) || 
            (UIOverlay.Default.IsInGameMenuActive() && Input.GetKeyUp(KeyCode.Escape))) 
        {
            UIOverlay.Default.ToggleInGameMenu();
        }

        if (Input.GetKeyUp(KeyCode.F5))
        {
            UIOverlay.Default.QuickSave();
        }
        
        if (Input.GetKeyUp(KeyCode.F9))
        {
            UIOverlay.Default.QuickLoad();
        }

        if (_buildConfig.CinematicModeEnabled && 
            (Input.GetKeyDown(KeyCode.H) && Input.GetKey(KeyCode.RightShift)))
        {
            CinematicMode.Default.ToggleEnabled();
        }
    }
    
    public Vector3 Restrain(Vector3 position)
    {
        // The lower y limit is relaxed by the panel's share of the screen, so the map bottom can
        // be scrolled above the panel.
        float targetPositionOffset = UIOverlay.Default.GetBottomPanelHeight() / Screen.height;
        return new Vector3(
            Mathf.Clamp(position.x, _width * _allowOffboundsMapRatio, Map.Default.Columns - _width * _allowOffboundsMapRatio),
            Mathf.Clamp(position.y, _height * _allowOffboundsMapRatio - 2 * _height * targetPositionOffset, Map.Default.Rows - _height * _allowOffboundsMapRatio),
            transform.position.z);
    }

    public void SetFollowingObject(Entity followEntity)
    {
        _followingEntity = followEntity;
    }

    public void ResetAutoCamera()
    {
        _followingEntity = null;
        _flyOver = false;
        _moveSmoothly = false;
    }

    /// <summary>
    /// This moves camera to the world space position and puts the target object into the center of the screen. 
    /// </summary>
    /// <param name="position">Desired world position. If value is out of bounds, camera may following different position.</param>
    /// <param name="immediatelly">If true, camera changes position instantly, otherwise is moves smoothly to target position</param>
    public void SetOnPosition(Vector3 position, bool immediatelly = false)
    {
        if (immediatelly)
        {
            ActualPosition = position;
            TargetPosition = position;
            // Writes the transform too, so the jump is visible in the same frame.
            PerfectPosition = ActualPosition;
        }
        else
        {
            TargetPosition = position;
        }
    }

    public void SetOnRelativePosition(Vector2 position)
    {
        // absolute position within the map on screen. 0,0 is bottom left corner, 1,1 is top right. this is absolute value without respect to camera.   
        ResetAutoCamera();
        // Relative coordinates: 0,0 is the bottom-left of the map and 1,1 is the top-right. The
        // result is clamped after this.
        var x = position.x * Map.Default.Columns;
        var y = position.y * Map.Default.Rows;
        var z = transform.position.z;
        
        var xyz = new Vector3(x, y, z);
        ActualPosition = xyz;
        TargetPosition = xyz;
        PerfectPosition = ActualPosition;
    }

    public Bounds OrthographicBounds()
    {
        // Uses the screen aspect rather than the camera aspect. Width equals height times the
        // aspect.
        float screenAspect = (float)Screen.width / (float)Screen.height;
        float cameraHeight = _mainCam.orthographicSize * 2;
        Bounds bounds = new Bounds(
            PerfectPosition,
            new Vector3(cameraHeight * screenAspect, cameraHeight, 0));
        return bounds;
    }
}
