/*
 * Explodes an unclaimed corpse chosen near a click, hitting the area around it. The corpse is
 * searched within the spell's Radius, stored by ResolveParameterBag, and used both as the AoE
 * indicator position and as the move goal. It goes back to its pool when the cast effect fires.
 * Casting needs enough energy for ManaCost, and damage is reduced for targets owned by or allied
 * with the caster.
 */
using System.Linq;
using AI.Behaviors.Spells.Micro;
using AI.Control;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Bars;
using Entities.Components.Control;
using Placeables;
using Services;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells
{
    public class CorpseExplosionBehavior : ACastBehavior
    {
        private Corpse _corpse;

        public CorpseExplosionBehavior(Commanded commanded) : base(commanded)
        {
            SetMicroTrigger(new CorpseExplosionTrigger(commanded, this));
        }

        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            var corpse = GetClosestCorpse(position);
            return corpse == null ? null : new ParameterBag {Corpse = corpse};
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            // A null bag, or a bag without a corpse, ends the behavior with Fail before any
            // casting.
            if (parameterBag == null)
            {
                Deactivate(DeactivationReason.Fail);
                return;
            }

            _corpse = parameterBag.Corpse;
            if (_corpse == null)
            {
                Deactivate(DeactivationReason.Fail);
            }
        }

        protected override Vector2 GetAoEIndicatorPosition(ParameterBag bag)
        {
            // With no corpse the indicator is placed at Vector2.zero.
            return bag != null && bag.Corpse != null ? bag.Corpse.transform.position : Vector2.zero;
        }

        protected override void UpdateCursorOnAoE(CursorControl cursorControl)
        {
            // Keeps the default neutral cursor while the area is being aimed.
            cursorControl.SetState(CursorState.Default, ActionState.Neutral);
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            var valid = base.ValidateAction(parameterBag);
            if (!valid)
            {
                return valid;
            }

            var corpse = parameterBag?.Corpse;
            return corpse == null || !corpse.isActiveAndEnabled || !corpse.IsNotClaimed
                ? new BehaviorValidation(Assemblies.Common.Enums.Error.InvalidTarget)
                : new BehaviorValidation(Assemblies.Common.Enums.Error.None);
        }

        protected override Assets.Scripts.AI.Move.MoveConfig GetMoveConfig()
        {
            // Moves until the corpse lies within cast range, with a zero offset.
            return new Assets.Scripts.AI.Move.AreaConfig(_corpse.transform.position, Vector2.zero, GetCastRange());
        }

        protected override void OnDoCastSpellEffect()
        {
            // The corpse goes back to its pool before the base cast effect runs.
            _corpse.ReturnToPool();
            base.OnDoCastSpellEffect();
        }

        private Corpse GetClosestCorpse(Vector2 position)
        {
            // The search uses the blast Radius, not a fixed click tolerance; the nearest unclaimed
            // corpse is chosen.
            var hits = Physics2D.OverlapCircleAll(position, Radius, 1 << LayerMaskUtils.CorpseLayer());
            var closestHit = hits.OrderBy(x => Vector2.Distance(x.transform.position, position)).FirstOrDefault(o => o.GetComponent<Corpse>() != null && o.GetComponent<Corpse>().IsNotClaimed);
            return closestHit != null
                ? closestHit.GetComponent<Corpse>()
                : null;
        }

        public override bool HasRequisites()
        {
            return GetComponent<Energized>().HasEnough(ManaCost);
        }

        protected override float GetCastRange()
        {
            return Range;
        }

        protected override Vector2 GetTargetPosition()
        {
            return _corpse.transform.position;
        }

        protected override AttackData CreateAttackData(Vector2 position, Entity target)
        {
            var attackData = base.CreateAttackData(position, target);
            // Damage to owned or allied units is divided by 3, so 90 becomes 30. Enemies and
            // targets without Loyal take full damage.
            if (target != null && target.GetComponent<Loyal>() != null &&
                target.GetComponent<Loyal>().IsOwnedOrAlly(Commanded.GetComponent<Loyal>()))
            {
                attackData.Damage /= 3;
            }

            return attackData;
        }
    }
}
