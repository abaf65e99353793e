/*
 * Modifiers that keep an entity alive. On defense, damage is capped at one below current
 * hitpoints, and ModifyHp cancels hp changes that would use up all the hitpoints. Applying and
 * removing only write a log line. The Thallan variant keeps the damage cap but cancels every hp
 * change while hitpoints are under 300.
 */
using System;
using Effects;
using Entities;
using Entities.Components.Bars;
using JetBrains.Annotations;
using UnityEngine;

namespace Modifiers
{
    [UsedImplicitly]
    public class DontLetDieModifier : Modifier
    {
        public override Effect Effect
        {
            get { return null; }
        }

        public override void ApplyModifier(Entities.Components.Modifiable modifiable)
        {
            Debug.Log("DontLetDieModifier apply");
        }

        public override void RemovedModifier(Entities.Components.Modifiable modifiable)
        {
            Debug.Log("DontLetDieModifier remove");
        }

        public override void ModifyAttack(Entities.Components.Attack.AttackData attackData)
        {
        }

        /// <summary>
        /// With 20 hitpoints and 50 damage, the damage becomes 19 and leaves 1 hitpoint.
        /// </summary>
        public override void ModifyDefense(Entities.Components.Attack.AttackData attackData)
        {
            var healthy = attackData.Target.GetComponent<Healthy>();

            attackData.Damage = Math.Min(attackData.Damage, healthy.CurrentHitpoints - 1);
        }

        public override void ModifyHp(HPChange change)
        {
            // An hp change that would take all or more of the current hitpoints is cancelled entirely,
            // not trimmed.
            if (change.Points * -1 >= change.Entity.GetComponent<Healthy>().CurrentHitpoints)
            {
                change.Points = 0;
            }
        }

        public override void EntityKill(Entity entity)
        {
        }

        public override void Update()
        {
        }
    }

    /// <summary>
    /// Inherits ModifyDefense, Effect and the logging apply and remove; only ModifyHp differs.
    /// </summary>
    [UsedImplicitly]
    public class DontLetThallanDieModifier : DontLetDieModifier
    {
        /// <summary>
        /// Sets the change to zero, whatever its sign, while current hitpoints are below 300; at
        /// 300 or more, changes pass through.
        /// </summary>
        public override void ModifyHp(HPChange change)
        {
            if (change.Entity.GetComponent<Healthy>().CurrentHitpoints < 300)
            {
                change.Points = 0;
            }
        }

        public override void EntityKill(Entity entity)
        {
        }

        public override void Update()
        {
        }
    }
}
