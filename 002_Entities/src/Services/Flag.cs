/*
 * Shows a flag with a tinted cloth, an icon and a minimap icon taken from a FlagDefinition. It
 * stays on the position of its assigned base: the setter moves it at once, and Update follows the
 * base every frame.
 */
using UnityEngine;
using Placeables;

namespace Services { 
    public class Flag : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer _clothSpriteRenderer;
        [SerializeField]
        private SpriteRenderer _iconSpriteRenderer;
        [SerializeField]
        private SpriteRenderer _minimapIconSpriteRenderer;

        private Base _baseObject;

        public Base BaseObject
        {
            set
            {
                _baseObject = value;
                // Setting null leaves the flag where it is and stops it from following.
                if (_baseObject != null)
                {
                    transform.position = _baseObject.transform.position;
                }
            }
        }
        public void Init(FlagDefinition flagDefinition, Color color)
        {
            _clothSpriteRenderer.color = color;
            _iconSpriteRenderer.sprite = flagDefinition.Icon;
            _minimapIconSpriteRenderer.sprite = flagDefinition.MinimapIcon;
        }

        public void Update()
        {
            if(_baseObject != null)
                transform.position = _baseObject.transform.position;
        }
    }
}
