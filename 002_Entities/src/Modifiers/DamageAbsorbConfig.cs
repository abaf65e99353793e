/*
 * Asset for damage-absorbing shields. Create makes a DamageAbsorbModifier, and Attach fills in its
 * effect, reduction rate and absorb pool from the serialized fields. The description shows only
 * the expiration time.
 */
using System.Diagnostics.CodeAnalysis;
using Effects;
using UnityEngine;

namespace Modifiers
{
    [CreateAssetMenu(menuName = "Modifier/DamageAbsorbConfig")]
    public class DamageAbsorbConfig : ModifierConfig
    {
        [SerializeField]
        private EffectConfig _effectConfig;

        [SerializeField,
         Range(0, 1)]
        private float _reductionRate;

        [SerializeField]
        private int _absorbDamage;

        public DamageAbsorbModifier Create()
        {
            var m = new DamageAbsorbModifier();
            Attach(m);
            return m;
        }

        /// <summary>
        /// Replaces the base Attach rather than extending it, so only these three fields are set on
        /// the modifier.
        /// </summary>
        protected override void Attach(Modifier modifier)
        {
            ((DamageAbsorbModifier)modifier).EffectConfig = _effectConfig;
            ((DamageAbsorbModifier)modifier).ReductionRate = _reductionRate;
            ((DamageAbsorbModifier)modifier).AbsorbDamage = _absorbDamage;
        }

        public override Modifier GetModifier()
        {
            return Create();
        }

        /// <summary>
        /// An expiration of 5 gives "for 5 seconds " and 1 gives "for 1 second "; at 0.1 or below
        /// the result is empty. Trim removes only the line break, so the space before it stays.
        /// </summary>
        public override string GetDescription()
        {
            var r = string.Empty;

            if (Expiration > 0.1f)
            {
                r += string.Format("for {0} {1} \n", Expiration, Expiration > 1.0f ? "seconds" : "second");
            }

            r = r.Trim(new[] { '\r', '\n' });

            return r;
        }
    }
}
