/*
 * Cooldown contract: check, advance and reset it, read or set its percentage, and read its time.
 */
namespace Abilities
{
    public interface ICooldown
    {
        bool HasCooldown();
        bool IsCooledDown();

        void UpdateCooldown();
        void ResetCooldown();
        float GetCooldownPercentage();
        void SetCooldownPercentage(float percentage);

        float GetCooldownTime();
    }
}
