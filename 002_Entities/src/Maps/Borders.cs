/*
 * Lays four tiled sprite strips around the map's rectangle and recomputes them on Awake and
 * whenever the component is edited in the inspector.
 */
using UnityEngine;

namespace Maps
{
    public class Borders : MonoBehaviour
    {
        [SerializeField] private Map _map;
        
        [SerializeField] private SpriteRenderer _bottom;
        [SerializeField] private SpriteRenderer _right;
        [SerializeField] private SpriteRenderer _top;
        [SerializeField] private SpriteRenderer _left;
        
        private void Awake()
        {
            Resize();
        }
        
        private void OnValidate()
        {
            Resize();
        }

        public void Resize()
        {
            // Each strip's centre sits half a unit outside one edge: for 10 columns and 6 rows,
            // bottom is (5, -0.5), top (5, 6.5), left (-0.5, 3) and right (10.5, 3).
            _bottom.transform.position = new Vector3(_map.Columns / 2f, -0.5f, 0);
            _top.transform.position = new Vector3(_map.Columns / 2f, _map.Rows + 0.5f, 0);
            
            _left.transform.position = new Vector3(-0.5f, _map.Rows / 2f, 0);
            _right.transform.position = new Vector3(_map.Columns + 0.5f, _map.Rows / 2f, 0);

            // Horizontal strips span Columns plus 2.5 so they run past the corners; vertical
            // strips span exactly Rows.
            var sizeForHorizontalBorders = new Vector2(_map.Columns + 2.5f, 2f);
            if (_bottom.size != sizeForHorizontalBorders || _top.size != sizeForHorizontalBorders)
            {
                _bottom.size = _top.size = sizeForHorizontalBorders;
            }

            var sizeForVerticalBorders = new Vector2(2f, _map.Rows);
            if (_left.size != sizeForVerticalBorders || _right.size != sizeForVerticalBorders)
            {
                _right.size = _left.size = sizeForVerticalBorders;
            }
        }
    }
}
