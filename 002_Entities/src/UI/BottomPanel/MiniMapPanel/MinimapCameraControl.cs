/*
 * Keeps the minimap camera centered over the whole map with an orthographic view, and checks its
 * position every frame so it follows a change in map size. Awake puts the camera on the
 * ground-only mask. MiniMap later leaves it on the objects mask after taking its ground snapshot.
 */
namespace UI.BottomPanel.MiniMapPanel
{
    using JetBrains.Annotations;

    using Maps;

    using UnityEngine;

    using Utils;

    public class MinimapCameraControl : MonoBehaviour
    {
        [SerializeField]
        private Camera _camera;

        [UsedImplicitly]
        public void Awake()
        {
            this._camera.cullingMask = Mask.MinimapGround.GetMask();
        }

        [UsedImplicitly]
        public void Start()
        {
            this.UpdatePosition();
            this.UpdateOrthoSize();
        }

        private void Update()
        {
            // Update position if necessary.
            if (Mathf.Abs(this._camera.transform.position.x - Map.Default.Columns / 2f) > 0.1f)
            {
                this.UpdatePosition();
            }
            if (Mathf.Abs(this._camera.transform.position.y - Map.Default.Rows / 2f) > 0.1f)
            {
                this.UpdatePosition();
            }
            if (Mathf.Abs(this._camera.orthographicSize - Map.Default.Rows) > 0.1f)
            {
                this.UpdateOrthoSize();
            }
        }

        private void UpdatePosition()
        {
            // Centers the camera on the map at z -10. For example, 128 columns by 64 rows gives
            // (64, 32).
            this._camera.transform.position = new Vector3(Map.Default.Columns / 2f, Map.Default.Rows / 2f, -10f);
        }

        private void UpdateOrthoSize()
        {
            // Half the rows as the orthographic size shows the full map height. Columns over rows
            // as the aspect covers every column; 64 rows and 128 columns give a size of 32 and an
            // aspect of 2.
            this._camera.orthographicSize = Map.Default.Rows / 2f;
            this._camera.aspect = (float)Map.Default.Columns / Map.Default.Rows;
        }
    }
}
