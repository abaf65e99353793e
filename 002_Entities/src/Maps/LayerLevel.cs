/*
 * Levels within a map layer, from tile up to cliff and ramp.
 */
namespace Maps
{
    public enum LayerLevel
    {
        Tile, OnTile, Object, 
        OnObject, Cliff, Ramp
    }
}
