using Configuration;
using UnityEngine;
using UnityEngine.Serialization;

namespace Abilities
{
    /// <summary>
    /// Base for ability assets that carry their own serialized label, description and icon, as
    /// shown in the ability UI and the map editor.
    /// </summary>
    public abstract class LabeledScriptableObject : ScriptableObject
    {
        [Header("UI")]
        [SerializeField] [FormerlySerializedAs("IconConfig")] private IconConfig _iconConfig;
        [SerializeField] [FormerlySerializedAs("Label")] private string _label;
        [TextArea] [SerializeField] [FormerlySerializedAs("Description")] private string _description;

        public IconConfig IconConfig => _iconConfig;

        /// <summary>
        /// Without a meta (as in the map editor) the plain label is given; otherwise it is
        /// formatted with the owner's shortcut.
        /// </summary>
        public virtual string GetLabel(AbilityMeta meta = null)
        {
            if (meta == null)
                return _label;

            return AbilityMeta.FormatLabel(_label, meta.Shortcut);
        }

        public virtual string GetDescription(AbilityMeta meta)
        {
            return AbilityMeta.FormatDescription(_description);
        }

        /// <summary>
        /// The icon of the owner's race; without an owner, the icon config's default.
        /// </summary>
        public virtual Icon GetSprite(AbilityMeta meta)
        {
            if (_iconConfig == null)
                return null;

            if (meta != null && meta.Owner != null && meta.Owner.GetEntity() != null)
                return _iconConfig.GetIcon(meta.Owner.GetEntity().Race);

            return _iconConfig.GetIcon();
        }
    }
}
