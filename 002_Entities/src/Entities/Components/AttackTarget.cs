/*
 * Pairs an entity chosen for attack with the attack method picked to hit it; both are fixed at
 * construction.
 */
using Entities.Components.Attack;

namespace Entities.Components
{
    public class AttackTarget
    {
        public readonly AttackMethod Method;
        public readonly Entity Target;

        public AttackTarget(Entity target, AttackMethod method) {
            Method = method;
            Target = target;
        }
    }
}
