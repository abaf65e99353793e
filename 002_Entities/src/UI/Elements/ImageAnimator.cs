using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Elements
{
    /// <summary>
    /// Image view animator as UI SpriteSheet. Needs reference to target image view and list of
    /// sprites to be presented. It simply iterates as long as it is not invisible.
    /// </summary>
    public class ImageAnimator : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [SerializeField] private float _fps = 8;

        [SerializeField] private List<Sprite> _sprites;

        private int _currentFrame;
        private float _fpsPause;

        void Update()
        {
            // Just wait if image is null or sprites are empty
            if (_image == null || _sprites.Count <= 0) { return; }

            // Limit the animation speed
            _fpsPause -= Time.deltaTime;
            // Frame interval is 1/_fps; a zero or negative fps falls back to one frame per second,
            // e.g. fps 8 gives 0.125 s.
            if (_fpsPause > 0) { return; }
            _fpsPause = (1f / (_fps > 0f ? _fps : 1));

            // Return back to the beginning if needed
            if (_currentFrame >= _sprites.Count) { _currentFrame = 0; }

            // Show current image frame
            if (_currentFrame < _sprites.Count) { _image.sprite = _sprites[_currentFrame]; }

            // Go for the next one or reset if invisible
            if (_image.color.a < 1f) { _currentFrame = 0; }
            else { ++_currentFrame; }
        }
    }
}
