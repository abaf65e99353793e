/*
 * Base for per-entity debug windows. Each instance takes its own window id in Awake. While the
 * component is enabled, OnGUI draws a translucent window at the entity's on-screen position,
 * filled by the subclass's DoMyWindow.
 */
using JetBrains.Annotations;
using UnityEngine;
using Entities;
using Entities.Components;

namespace Services.Debug {
    public abstract class EntityDebug : EntityComponent
    {
        private int _windowIdentifier;
        /// <summary>
        /// Shared counter, so each instance gets a different id, counting up from 20.
        /// </summary>
        private static int _nextWindowId = 20;
        private GUIStyle _windowStyle;
        protected GUIStyle LabelStyle;

        protected abstract void DoMyWindow(int windowIdentifier);

        protected void Init(Entity entity, bool initAsEnabled)
        {
            enabled = initAsEnabled;
        }

        private void Awake()
        {
            _windowIdentifier = _nextWindowId++;
            LabelStyle = new GUIStyle
            {
                wordWrap = false,
                normal = { textColor = Color.white },
                fontSize = 12
            };
        }

        private void OnGUI()
        {
            // The style copies GUI.skin, which Unity only allows inside OnGUI, so it is built here
            // on the first call with a 70% opaque black background.
            if (_windowStyle == null)
            {
                _windowStyle = new GUIStyle(GUI.skin.window);
                var texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                texture.SetPixel(0, 0, new Color(0, 0, 0, 0.7f));
                texture.Apply();
                _windowStyle.normal.background = texture;
            }

            var worldPos = Camera.main.WorldToScreenPoint(GetEntity().gameObject.transform.position);
            // Screen points count y from the bottom and GUI rects from the top, so y is flipped.
            worldPos.y = Screen.height - worldPos.y;

            var screenPos = new Rect(worldPos, Vector2.zero);

            GUILayout.Window(_windowIdentifier, screenPos, DoMyWindow, GetEntity().gameObject.name, _windowStyle, GUILayout.MaxWidth(220f), GUILayout.MaxHeight(350f));
        }
    }
}
