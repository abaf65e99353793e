/*
 * Attack with no behavior of its own: the base AttackMethod resolves damage at once, and
 * AttackMethodConfig builds this type by default.
 */
using System;
using Entities.Attributes;
using Entities.Components.Attack.Configs;
using Maps;
using Services;
using UnityEngine;
using UnityEngine.Serialization;

namespace Entities.Components.Attack
{
    [Serializable]
    public class MeleeMethod : AttackMethod
    {
        public MeleeMethod(AttackSpeed attackSpeed, Damage damage, Entity entity) : base(attackSpeed, damage, entity)
        {
        }
    }
}
