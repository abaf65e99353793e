/*
 * Places a minimap marker at an anchored point and spins its circle continuously. Each Place call
 * restarts the spin from zero degrees, and SetColor tints the circle's Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.BottomPanel.MiniMapPanel
{
    public class MiniMapMarker : MonoBehaviour
    {
        [SerializeField] private RectTransform _rectTransform;
        public RectTransform Circle;
        public RectTransform Icon;

        private float _time;

        void Awake()
        {
            var img = Circle.GetComponent<Image>();
            if (img != null) { img.material.color = Color.white; }
        }

        public void Place(Vector2 place)
        {
            _rectTransform.anchoredPosition = place;
            _time = 0;
        }

        void Update()
        {
            // The angle grows by 90 degrees per second, so two seconds after Place the circle sits
            // at 180 degrees.
            _time += (Time.deltaTime * 90);
            Circle.rotation = Quaternion.Euler(0, 0, _time);
        }

        public void SetColor(Color newColor)
        {
            var img = Circle.GetComponent<Image>();
            if (img != null) { img.color = newColor; }
        }
    }
}
