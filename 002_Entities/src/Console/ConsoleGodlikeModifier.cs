/*
 * Multiplies every outgoing attack's damage by 1000 and zeroes incoming damage. While attached, it
 * also refills the entity's energy by one point per Update call until the energy is full.
 */
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Bars;
using Modifiers;

namespace Console
{
  public class ConsoleGodlikeModifier : Modifier
  {
    private Energized _energized;

    public override Effects.Effect Effect
    {
      get { return null; }
    }

    public override void ApplyModifier(Modifiable modifiable)
    {
      // Cached for Update; stays null if the entity has no Energized component, which turns the
      // refill off.
      _energized = modifiable.GetComponent<Energized>();
    }

    public override void RemovedModifier(Modifiable modifiable)
    {
      _energized = null;
    }

    public override void ModifyAttack(AttackData attackData)
    {
      attackData.Damage *= 1000;
    }

    public override void ModifyDefense(AttackData attackData)
    {
      attackData.Damage = 0;
    }

    public override void ModifyHp(HPChange change)
    {
    }

    public override void EntityKill(Entity entity)
    {
    }

    public override void Update()
    {
      if (_energized != null && _energized.MissingEnergy > 0)
      {
        _energized.ChangeEnergy(1);
      }
    }
  }
}
