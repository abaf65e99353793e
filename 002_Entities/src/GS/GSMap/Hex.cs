using UnityEngine;

namespace GS.GSMap
{
    /// <summary>
    /// The tile of one hex node. It knows what it is made of and can be highlighted, for example
    /// to show where a squad may move.
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    public class Hex : MonoBehaviour
    {
        public GSTileComposition Composition;
        public Color HighlightColor = new Color(0.6f, 1f, 0.6f, 1f);

        private SpriteRenderer _renderer;
        private Color _color = Color.white;

        public void Awake()
        {
            _renderer = GetComponent<SpriteRenderer>();
            _color = _renderer.color;
        }

        public void SetHighlighted(bool highlighted)
        {
            if (_renderer == null)
            {
                return;
            }

            _renderer.color = highlighted ? HighlightColor : _color;
        }
    }
}
