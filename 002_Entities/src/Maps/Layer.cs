/*
 * Map layers: ground, water and air.
 */
namespace Maps
{
    public enum Layer
    {
        Ground,
        Water,
        Air
    }
}
