/*
 * A transform spell asset that needs no target input and creates one TransformBehavior carrying
 * the form and effect to use.
 */
using AI.Behaviors;
using AI.Behaviors.Configs;
using Effects;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Abilities.Spells
{
    [CreateAssetMenu(menuName = "Ability/Transform")]
    public class TransformAbility : LabeledBehaviorConfig
    {
        public string Form;
        public EffectConfig Effect;

        public override bool RequiresInput
        {
            get { return false; }
        }

        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            var result = new Dictionary<string, Type>();
            // Appending Form keeps the key distinct per form; for example, Form "Wolf" gives
            // "TransformBehaviorWolf", the same string SetupBehavior sets as the behavior's Name.
            result.Add("TransformBehavior" + Form, typeof(TransformBehavior));
            return result;
        }

        protected override void SetupBehavior(ABehavior behavior)
        {
            ((TransformBehavior)behavior).Name = "TransformBehavior" + Form;
            ((TransformBehavior) behavior).Effect = Effect;
            ((TransformBehavior) behavior).Form = Form;
        }
    }
}
