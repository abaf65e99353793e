/*
 * Shows an icon bubble over the unit that carries this modifier. Update creates the bubble through
 * UIOverlay when the unit is visible and has none, and destroys it while the unit is hidden.
 * Removal destroys any bubble that is left. ConsumeGoblinModifier reuses this behavior by calling
 * the base methods.
 */
using Configuration;
using Effects;
using Entities;
using UI;
using UnityEngine;

namespace Modifiers
{
    public class ShowIconModifier : Modifier
    {
        private readonly IconConfig _iconConfig;

        private Entities.Units.Unit _unit;

        private Entities.Components.HideAble _unitHideable;

        private GameObject _bubble;

        public ShowIconModifier(IconConfig iconConfig)
        {
            _iconConfig = iconConfig;
        }

        public override Effect Effect
        {
            get { return null; }
        }

        /// <summary>
        /// Caches the Unit and HideAble components; without HideAble, the unit counts as never
        /// hidden.
        /// </summary>
        public override void ApplyModifier(Entities.Components.Modifiable modifiable)
        {
            _unit = modifiable.GetComponent<Entities.Units.Unit>();
            _unitHideable = modifiable.GetComponent<Entities.Components.HideAble>();
        }

        public override void RemovedModifier(Entities.Components.Modifiable modifiable)
        {
            _unit = null;
            if (_bubble != null)
            {
                Object.Destroy(_bubble);
            }
        }

        public override void ModifyAttack(Entities.Components.Attack.AttackData attackData)
        {
        }

        public override void ModifyDefense(Entities.Components.Attack.AttackData attackData)
        {
        }

        public override void ModifyHp(HPChange change)
        {
        }

        public override void EntityKill(Entities.Entity entity)
        {
        }

        public override void Update()
        {
            var hidden = _unitHideable != null && _unitHideable.IsHidden(0);
            if (hidden && _bubble != null)
            {
                Object.Destroy(_bubble);
                _bubble = null;
            }

            if (!hidden && _bubble == null)
            {
                // The sprite is chosen from the icon config by the unit's race.
                _bubble = UIOverlay.Default.ShowUnitIconBubble(_unit, _iconConfig.GetSprite(_unit.Race));
            }
        }
    }
}
