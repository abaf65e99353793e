/*
 * Acts only when it is removed: it remembers the entity it was applied to and, on removal, gives
 * that entity a very large negative hp change. While applied it changes no attack, defense or hp
 * data and has no visual effect.
 */
using Effects;
using Entities;

namespace Modifiers
{
    public class ExpireEntityModifier : Modifier
    {
        private Entity _entity;

        public override Effect Effect
        {
            get { return null; }
        }

        public override void ApplyModifier(Entities.Components.Modifiable modifiable)
        {
            _entity = modifiable.GetEntity();
        }

        public override void RemovedModifier(Entities.Components.Modifiable modifiable)
        {
            // Depends on ApplyModifier having run first, since _entity is set only there.
            _entity.ChangeHp(-1000000);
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

        public override void EntityKill(Entity entity)
        {
        }

        public override void Update()
        {
        }
    }
}
