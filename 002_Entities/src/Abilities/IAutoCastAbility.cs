/*
 * Ability that also supports autocast, toggled and queried per AbilityMeta.
 */
namespace Abilities
{
    public interface IAutoCastAbility : IAbility {
        void EnableAutoCast(AbilityMeta meta);
        void DisableAutoCast(AbilityMeta meta);

        bool HasAutoCast(AbilityMeta meta);
        bool IsAutoCastEnabled(AbilityMeta meta);
    }
}
