/*
 * Charge counter contract: check chargeability and remaining charges, consume one, read the count.
 */
namespace Abilities
{
    public interface ICharges
    {
        bool IsChargeable();
        bool HasChargesLeft();

        void UseCharge();

        int GetCharges();
    }
}
