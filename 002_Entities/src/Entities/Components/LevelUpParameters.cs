/*
 * Carries one level-up event: the Experienced that raised it, the level reached, and whether
 * visual feedback should be skipped.
 */
using Entities;

namespace Entities.Components
{
    public class LevelUpParameters
    {
        public readonly int Level;
        public readonly bool Silently;
        public readonly Experienced Experienced;

        public LevelUpParameters(Experienced experienced, int level, bool silently)
        {
            Experienced = experienced;
            Level = level;
            Silently = silently;
        }
    }
}
