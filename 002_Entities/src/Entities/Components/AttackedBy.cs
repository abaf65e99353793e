/*
 * Records which entity made an attack and a time value for it.
 */
namespace Entities.Components {
    public class AttackedBy {
        public Entity Attacker;
        public float Time;
    }
}
