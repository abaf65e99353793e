/*
 * Ability with level attributes, upgrade and level application per meta, and an ultimate flag.
 */
using System.Collections.Generic;

namespace Abilities
{
    public interface ILevelableAbility
    {
        List<ILevelableAttributes> GetLevels();
        void Upgrade (AbilityMeta meta);
        void ApplyLevel (AbilityMeta meta);
        bool IsUltimate();
    }
}
