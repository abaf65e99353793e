/*
 * One level's attributes: applied to an AbilityMeta, with their own description.
 */
namespace Abilities
{
    public interface ILevelableAttributes
    {
        void Apply (AbilityMeta abilityMeta);
        string GetDescription();
    }
}
