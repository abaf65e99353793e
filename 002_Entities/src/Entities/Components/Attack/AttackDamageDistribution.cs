/*
 * How attack damage is applied: target, splash or raycast.
 */
namespace Entities.Components.Attack
{
    public enum AttackDamageDistribution
    {
        Target, Splash, Raycast
    }
}
