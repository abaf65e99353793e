/*
 * Draws high grass layers on the OnGround sorting layer instead of Ground.
 */
using Utils;

namespace MutableContexts.Tiles {
    public class HighGrassTile : Tile {
        protected override string SortingLayerName => RenderingLayer.OnGround.SortingLayerName();
    }
}
