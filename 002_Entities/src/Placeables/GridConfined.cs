/*
 * Stores a placeable's grid footprint as a GridConfinedSize and a LayerLevel. AddTo attaches the
 * component and sets both values in one call. When the object is selected in the editor, the
 * footprint is drawn as a magenta wire box at the position Map.Default projects for it.
 */
using Maps;
using UnityEngine;

namespace Placeables
{
    [RequireComponent(typeof(Placeable))]
    public class GridConfined : MonoBehaviour
    {
        [SerializeField] public LayerLevel Level;

        [SerializeField] private GridConfinedSize _size;

        public Layer Layer
        {
            // The layer is not cached. Each read fetches it again from the required Placeable
            // component.
            get { return GetComponent<Placeable>().Layer; }
        }

        public GridConfinedSize Size
        {
            get { return _size; }
        }

        public int Width
        {
            get { return _size.Width; }
        }

        public int Height
        {
            get { return _size.Height; }
        }

        public int MaxDimension
        {
            get { return _size.MaxDimension; }
        }

        public static GridConfined AddTo(GameObject gameObject, GridConfinedSize size, LayerLevel layerLevel)
        {
            var data = gameObject.AddComponent<GridConfined>();
            data._size = size;
            data.Level = layerLevel;
            return data;
        }

        private void OnDrawGizmosSelected()
        {
            // The previous gizmo color is saved and restored so other gizmo drawing is not tinted
            // magenta.
            var oldColor = Gizmos.color;
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireCube(Map.Default.ProjectPosition(_size.GetSize(), transform.position), _size.GetSize());
            Gizmos.color = oldColor;
        }
    }
}
