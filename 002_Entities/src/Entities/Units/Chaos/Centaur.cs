/*
 * Chaos unit with Tank formation that can apply one configured modifier when it starts.
 */
using System;
using AI.Behaviors;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Units.Chaos;
using Modifiers;
using Pathfinding;
using Pathfinding.Agents;
using Services;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using Random = UnityEngine.Random;

namespace Entities.Units.Chaos
{
    public class Centaur : Unit
    {
        public override FormationType FormationType => FormationType.Tank;
        public ModifierConfig ModifierConfig;
        
        /// <summary>
        /// The modifier is added through Modifiable before base.Start runs; a null ModifierConfig
        /// skips it.
        /// </summary>
        public void Start()
        {
            if (ModifierConfig != null)
            {
                Debug.Log("Adding modifier");
                GetComponent<Modifiable>().AddModifier(ModifierConfig);
            }
            
            base.Start();
        }
    }
}
