/*
 * Mutable record describing one attack; AttackEnchantment.Hit reads its Target and may overwrite
 * its AttackType.
 */
using Assemblies.Common.Enums;
using Abilities;
using Missiles;
using UnityEngine;

namespace Entities.Components.Attack
{
    public class AttackData
    {
        public AttackMethod AttackMethod;
        public Entity Target;
        public Entity Attacker;
        public int Damage;
        public AttackType AttackType;
        public float MissChance;
        public float EvasionChance;
        public bool InstantKill;
    }
}
