/*
 * Holder of a single IAbility, with a presence check, a getter and a setter.
 */
namespace Abilities
{
    public interface IHasAbility
    {
        bool HasAbility();

        IAbility GetAbility();
        void SetAbility (IAbility workflow);
    }
}
