/*
 * Focus choices that repeat HeroicAttribute's first three names: rage, cunning and intelligence.
 */
namespace Entities.Components
{
    public enum HeroicFocus
    {
        Rage, Cunning, Intelligence
    }
}
