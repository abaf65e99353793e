/*
 * Autocast switch: query whether it is available and enabled, then enable or disable it.
 */
namespace Abilities
{
    public interface IAutoCast {
        bool CanAutoCast();
        bool IsAutoCastEnabled();
        
        void EnableAutoCast();
        void DisableAutoCast();
    }
}
