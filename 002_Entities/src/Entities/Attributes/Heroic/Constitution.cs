/*
 * Turns each whole point of constitution into 25 maximum hit points on the hero's Healthy
 * component, also granted as current hit points. Initialization resets the health attribute and
 * rebuilds the bonus from the modified value. Later changes apply only the difference in whole
 * points, through ApplyHealthChange and ChangeHitpoints.
 */
namespace Entities.Attributes.Heroic
{
    using System;
    using Components;
    using Components.Bars;

    [Serializable]
    public class Constitution : AbstractHeroicAttribute
    {
        /// <summary>
        /// Set by OnInitialize, which must run before any of the change methods.
        /// </summary>
        private Healthy _healthy;

        public Constitution(float value) : base(value)
        {
        }

        public override void AddAttributeValue(int change, Heroic heroic)
        {
            this.ApplyModifierPermanently(new AbsoluteRelativeFloat(change, 0));
            // For example, a change of 2 gives 50, added both to the max and to the current hit
            // points.
            int change2 = change * HitPointsPerPoint();
            this.ApplyHealthChange(change2);
            this._healthy.ChangeHitpoints(change2, false);
        }

        private void ApplyHealthChange(int hpChange)
        {
            this._healthy.HealthAttribute.ApplyModifierPermanently(new AbsoluteRelativeFloat(hpChange, 0));
        }

        public override void AddModifier(AbsoluteRelativeFloat modifier, Heroic heroic)
        {
            float modifiedValue = this.GetModifiedValue();
            this.AddModifier(modifier);
            // Whole points before and after are compared, so HP follows the same truncation
            // as initialization.
            int change = ((int) this.GetModifiedValue() - (int) modifiedValue) * HitPointsPerPoint();
            this.ApplyHealthChange(change);
            this._healthy.ChangeHitpoints(change, false);
        }

        public override string GetDescription()
        {
            return string.Format("Each constitution point grants: \n+{0} permanent HP", HitPointsPerPoint());
        }

        public override string GetLabel()
        {
            return "Constitution";
        }

        public static int HitPointsPerPoint()
        {
            return 25;
        }

        protected override void OnInitialize(Heroic heroic)
        {
            this._healthy = heroic.GetComponent<Healthy>();
            int change = ((int) this.GetModifiedValue()) * HitPointsPerPoint();
            // Reset zeroes the health attribute's base max and current value so the start-up bonus
            // is not stacked on an earlier one; for example, 3.7 points truncate to 3, giving 75
            // HP.
            this._healthy.HealthAttribute.Reset();
            this.ApplyHealthChange(change);
            this._healthy.ChangeHitpoints(change, false);
        }

        public override void RemoveModifier(AbsoluteRelativeFloat modifier, Heroic heroic)
        {
            // Captured before removal so the drop can be measured in whole points: going from 4.2
            // to 2.9 gives (2 - 4) × 25 = -50.
            float modifiedValue = this.GetModifiedValue();
            this.RemoveModifier(modifier);
            int change = ((int) this.GetModifiedValue() - (int) modifiedValue) * HitPointsPerPoint();
            this.ApplyHealthChange(change);
            this._healthy.ChangeHitpoints(change, false);
        }
    }
}
