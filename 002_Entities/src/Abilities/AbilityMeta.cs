/*
 * Per-ability settings for one owner: on or off state, level, slot position, display group and
 * strategy, source, shortcut key, and the ability itself. The ability is stored in one of two
 * serialized fields, depending on whether it is a Unity object or a SerializableAbility, and
 * GetAbility reads them back in that order. Static helpers wrap labels, descriptions and
 * requirements in Unity rich-text tags.
 */
using System;
using Entities.Components;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Abilities
{
    [Serializable]
    public class AbilityMeta
    {
        public bool Disabled;

        public int Position;

        public DisplayGroup Display;

        public DisplayStrategy DisplayStrategy;

        public AbilityCollector Owner;

        public AbilitySource Source = AbilitySource.Action;

        [SerializeField]
        public KeyCode Shortcut = KeyCode.None;

        /// <summary>
        /// FormerlySerializedAs keeps data saved under the old field name Ability.
        /// </summary>
        [SerializeField, UsedImplicitly, FormerlySerializedAs("Ability")]
        private UnityEngine.Object _ability;

        [SerializeField, UsedImplicitly]
        private SerializableAbility _serializableAbility;

        /// <summary>
        /// Levels start at 1; the old name Level is kept for saved data.
        /// </summary>
        [SerializeField, FormerlySerializedAs("Level")]
        private int _level = 1;

        /// <summary>
        /// If the ability is of neither type, both fields stay null, an error is logged, and
        /// GetAbility later returns null.
        /// </summary>
        public AbilityMeta(IAbility ability)
        {
            var unityType = ability as UnityEngine.Object;
            if (unityType != null)
            {
                _ability = unityType;
                return;
            }

            var serializableAbility = ability as SerializableAbility;
            if (serializableAbility != null)
            {
                _serializableAbility = serializableAbility;
                return;
            }

            Debug.LogErrorFormat("AbilityMeta is invalid, the prvided IAbility {0} is of unsupported type, Has to be a child of UnityEnfine.Object or be serializable.", ability.Identifier);
        }

        /// <summary>
        /// A level of 0 or below disables the ability just as Disabled does.
        /// </summary>
        public bool Active { get { return _level > 0 && !Disabled; } }

        public int Level { get { return _level; } }

        public void IncreaseLevel()
        {
            // No upper bound is enforced here.
            _level ++;
        }

        public void ResetLevel(int newLevel)
        {
            _level = newLevel;
        }

        public bool IsLevelable()
        {
            return GetAbility() is ILevelableAbility;
        }

        public string GetAbilityGroupKey()
        {
            // The identifier followed by the position, so one ability placed in two slots gives
            // two separate group keys.
            return GetAbility().Identifier + Position;
        }

        public IAbility GetAbility()
        {
            var abilityOriginal = _ability as IAbility;
            // The Unity object wins if it implements IAbility; otherwise the serializable ability
            // is returned, which may also be null.
            return abilityOriginal ?? _serializableAbility;
        }

        public void Attach(AbilityCollector owner)
        {
            GetAbility().OnAttached(owner, this);
        }

        public void Detach(AbilityCollector owner)
        {
            GetAbility().OnDetached(owner, this);
        }

        public static string FormatLabel(string label, KeyCode shortcut)
        {
            if (shortcut == KeyCode.None)
                return string.Format("<size=18>{0}</size>", label);

            // A non-breaking space keeps the shortcut on the label's line; for example, "Move"
            // with KeyCode.M gives <size=18>Move [<color=orange>M</color>]</size>.
            return string.Format("<size=18>{0}\u00A0[<color=orange>{1}</color>]</size>", label, shortcut);
        }

        public static string FormatDescription(string description)
        {
            // Null or empty text is returned unchanged, so no empty tags are produced.
            return string.IsNullOrEmpty(description) ? description : string.Format("<size=16>{0}</size>", description);
        }

        public static string FormatRequirement(string requirement)
        {
            return string.IsNullOrEmpty(requirement) ? requirement : string.Format("<size=16><color=orange>{0}</color></size>", requirement);
        }
    }
}
