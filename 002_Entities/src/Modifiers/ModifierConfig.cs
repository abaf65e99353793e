/*
 * Base for ScriptableObject assets that build modifiers. Each subclass's GetModifier creates a
 * Modifier and calls Attach, which copies the serialized classification settings onto it. The
 * asset's name serves as its identifier, and each subclass writes its own description text.
 */
using Configuration;
using Entities;
using Entities.Components.Attack;
using UnityEngine;
using UnityEngine.Serialization;

namespace Modifiers
{
    public abstract class ModifierConfig : ScriptableObject
    {
        public IconConfig IconConfig;

        /// <summary>
        /// AlignmentType lists the old serialized name "Effect".
        /// </summary>
        [SerializeField]
        protected ModifierApplication Application;

        /// <summary>
        /// FormerlySerializedAs makes values saved under the old field name load into the renamed
        /// field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("Effect")]
        protected ModifierEffect AlignmentType;

        [SerializeField, FormerlySerializedAs("_modifierAffectingType")]
        protected ModifierAffect AffectingType;

        [SerializeField]
        public AttackType AttackType;

        [SerializeField]
        public ModifierType Type;

        [SerializeField, FormerlySerializedAs("_dispellable")]
        protected bool Dispellable;

        [SerializeField]
        public bool HideExpiration;

        /// <summary>
        /// Attach does not copy this; DamageAbsorbConfig reads it for its description.
        /// </summary>
        [SerializeField, Tooltip("Expiration time.")]
        public float Expiration;

        public string Identifier
        {
            get { return name; }
        }

        public abstract Modifier GetModifier();

        public abstract string GetDescription();

        /// <summary>
        /// Accepts every player and entity.
        /// </summary>
        public bool ValidateTarget(Player player, Entity entity)
        {
            return true;
        }

        public ModifierAffect GetAffectingType()
        {
            return AffectingType;
        }

        /// <summary>
        /// Copies six settings; IconConfig, HideExpiration and Expiration stay on the asset.
        /// </summary>
        protected virtual void Attach(Modifier modifier)
        {
            modifier.AlignmentType = AlignmentType;
            modifier.AffectingType = AffectingType;
            modifier.Application = Application;
            modifier.Dispellable = Dispellable;
            modifier.AttackType = AttackType;
            modifier.Type = Type;
        }
    }
}
