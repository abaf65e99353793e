/*
 * Neutral shop type that uses Shop's behaviour with no additions.
 */
namespace Entities.Buildings.Neutral {
    public class Merchant : Shop {

    }
}
