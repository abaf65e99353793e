/*
 * Scene-wide debug panel whose buttons toggle fog of war, per-entity debug windows and the bot
 * debug container, while a row of toggles sets game speed. Fog of war is switched directly on the
 * map's FogOfWar component, and the minimap is asked to redraw. Entity and bot debugging are only
 * announced through NotificationCenter, and DebugManager on the same object listens for the entity
 * one. Each button press rewrites the three button labels from the local flags.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Maps;
using Fow;
using UI.BottomPanel.MiniMapPanel;
using Services;

namespace Services.Debug { 
    [RequireComponent(typeof(DebugManager))]
    public class SceneDebugPanel : MonoBehaviour
    {
        [SerializeField]
        private Text _fowButton;
        [SerializeField]
        private Text _entityButton;
        [SerializeField]
        private Text _botButton;

        private bool _uiDebugContainerOpen;
        private bool _entityDebugenabled;
        private bool _formationDebugenabled;
        private bool _fogOfWarEnabled;

        private GUIStyle _style;
        private float _scale;
        private float _rowHeight;
        private float _fontSizeRatio;

        private const float DefaultFixedDeltaTime = .02f;

        private static SceneDebugPanel _default;
        /// <summary>
        /// Returns the instance set in Awake, or looks one up in the scene when none is set yet.
        /// </summary>
        public static SceneDebugPanel Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<SceneDebugPanel>();
                }
                return _default;
            }
        }

        private void Awake()
        {
            _default = this;
        }

        private void Start()
        {
            var fogOfWar = Map.Default.gameObject.GetComponent<FogOfWar>();
            // Read once so the label matches the map's initial fog state; a missing component
            // counts as off.
            _fogOfWarEnabled = fogOfWar != null && fogOfWar.enabled;
            UpdateLabels();
        }

        // Called from button's on-value-changed events
        [UsedImplicitly]
        public void OnToggleFow()
        {
            var fogOfWar = Map.Default.gameObject.GetComponent<FogOfWar>();
            if (fogOfWar != null)
            {
                fogOfWar.enabled = !fogOfWar.enabled;
                _fogOfWarEnabled = fogOfWar.enabled;
            }
            // The minimap's textures are refreshed so they show the new fog state.
            var miniMap = FindObjectOfType<MiniMap>();
            if (miniMap != null)
            {
                miniMap.RefreshTextures();
            }
            UpdateLabels();
        }

        //Called from button events
        [UsedImplicitly]
        public void OnToggleEntityDebug()
        {
            _entityDebugenabled = !_entityDebugenabled;
            // The new flag is posted as UserInfo, and DebugManager reads it as the enabled state
            // for every entity window.
            NotificationCenter.Default.PostNotification(DebugManager.EnableEntityDebugingNotification, this, _entityDebugenabled);
            UpdateLabels();
        }

        //Called from button events
        [UsedImplicitly]
        public void OnToggleBotDebug()
        {
            _uiDebugContainerOpen = !_uiDebugContainerOpen;
            NotificationCenter.Default.PostNotification("MatrixConsole.EnableBotDebugNotification", this, _uiDebugContainerOpen);
            UpdateLabels();
        }

        //Called from button's on-value-changed events
        [UsedImplicitly]
        public void OnSpeedToggleChange()
        {
            var toggles = GetComponentsInChildren<Toggle>();
            // The index of the first toggle that is on picks the speed; index 1 and any index
            // above 4 give normal speed.
            switch (System.Array.IndexOf(toggles, toggles.First(x => x.isOn)))
            {
                case 0:
                    ChangeSpeedTo(.25f);
                    break;
                case 2:
                    ChangeSpeedTo(1.5f);
                    break;
                case 3:
                    ChangeSpeedTo(5f);
                    break;
                case 4:
                    ChangeSpeedTo(10f);
                    break;
                default:
                    ChangeSpeedTo(1f);
                    break;
            }
        }

        private void UpdateLabels()
        {
            _fowButton.text = "Fow " + (_fogOfWarEnabled ? "On" : "Off");
            _entityButton.text = "Ent. " + (_entityDebugenabled ? "On" : "Off" );
            _botButton.text = "Bot " + (_uiDebugContainerOpen ? "On" : "Off");
        }

        /// <summary>
        /// Scaling fixedDeltaTime with timeScale keeps the number of physics steps per real second
        /// unchanged; at speed 5 it becomes 0.1.
        /// </summary>
        private void ChangeSpeedTo(float speed)
        {
            Time.timeScale = speed;                                        // This is how we change the speed
            Time.fixedDeltaTime = DefaultFixedDeltaTime * speed;            // With this we change the time interval for physics calls
        }
    }
}
