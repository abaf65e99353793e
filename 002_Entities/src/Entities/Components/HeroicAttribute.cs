/*
 * Six heroic attributes; the first three also name HeroicFocus values.
 */
namespace Entities.Components
{
    public enum HeroicAttribute
    {
        Rage, Cunning, Intelligence, 
        Constitution, Stamina, Dexterity
    }
}
