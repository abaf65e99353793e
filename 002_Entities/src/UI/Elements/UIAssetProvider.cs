using UnityEngine;

namespace UI.Elements
{
    /// <summary>
    /// Scene-level access point to the assets shared by the user interface, such as the font that
    /// TextStyle gives its texts.
    /// </summary>
    [ExecuteInEditMode]
    public class UIAssetProvider : MonoBehaviour
    {
        [SerializeField] private Font _userInterfaceFont;

        private static UIAssetProvider _default;
        public static UIAssetProvider Default
        {
            get
            {
                // Falls back to a scene search when accessed before Awake has run; stays null if
                // no provider exists in the scene.
                if (_default == null)
                {
                    _default = FindObjectOfType<UIAssetProvider>();
                }
                return _default;
            }
        }

        public Font UserInterfaceFont
        {
            get { return _userInterfaceFont; }
        }

        public void Awake()
        {
            _default = this;
        }
    }
}
