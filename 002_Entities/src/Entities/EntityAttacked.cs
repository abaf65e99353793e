/*
 * Carries one attack: who attacked, which entity was hit, and the attack data.
 */
using Entities.Components.Attack;

namespace Entities
{
    public class EntityAttacked
    {
        public Entity Attacker;
        public Entity Entity;
        public AttackData AttackData;
    }
}
