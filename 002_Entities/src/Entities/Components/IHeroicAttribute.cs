/*
 * Heroic attribute hooks: initialize, add a value, react to kills, hits and being hit, and update.
 */
namespace Entities.Components
{
    public interface IHeroicAttribute
    {
        void Initialize (Heroic heroic);
        void AddAttributeValue(int chnage, Heroic heroic);
        
        void OnKillingTarget ();
        void OnHitTarget ();
        void OnBeignHit ();
        
        void OnUpdate (Heroic heroic);
    }
}
