// Stand-in for the fog-of-war package: conversions between world positions and fog texture pixels.
using UnityEngine;

namespace Fow
{
    /// <summary>
    /// The fog lies in the world's XY plane. mapOffset is the world point at the centre of the fog,
    /// mapResolution its size in pixels, mapSize the world length of its longer side. Fog pixel
    /// (i, j) covers fog positions [i, i+1) x [j, j+1).
    /// </summary>
    public static class FogOfWarConversion
    {
        public static Vector2 WorldToFogPlane(Vector3 position)
        {
            return new Vector2(position.x, position.y);
        }

        /// <summary>
        /// A point of the fog plane back in the world; plane is the depth off the plane.
        /// </summary>
        public static Vector3 FogPlaneToWorld(float x, float y, float plane)
        {
            return new Vector3(x, y, plane);
        }

        public static Vector2 WorldToFog(Vector2 position, Vector2 mapOffset, Vector2 mapResolution, float mapSize)
        {
            var pixelsPerUnit = Mathf.Max(mapResolution.x, mapResolution.y) / mapSize;
            return (position - mapOffset) * pixelsPerUnit + mapResolution * 0.5f;
        }

        public static Vector2 FogToWorld(Vector2 fogPosition, Vector2 mapOffset, Vector2 mapResolution, float mapSize)
        {
            var unitsPerPixel = mapSize / Mathf.Max(mapResolution.x, mapResolution.y);
            return (fogPosition - mapResolution * 0.5f) * unitsPerPixel + mapOffset;
        }

        /// <summary>
        /// The fog pixel a world position lies in, as integer pixel coordinates.
        /// </summary>
        public static void WorldToFogPixel(Vector2 position, Vector2 mapOffset, Vector2 mapResolution, float mapSize, out int x, out int y)
        {
            var fog = WorldToFog(position, mapOffset, mapResolution, mapSize);
            x = Mathf.FloorToInt(fog.x);
            y = Mathf.FloorToInt(fog.y);
        }

        /// <summary>
        /// The world position of the centre of the fog pixel the position lies in.
        /// </summary>
        public static Vector2 SnapWorldPositionToNearestFogPixel(Vector2 position, Vector2 mapOffset, Vector2 mapResolution, float mapSize)
        {
            int x, y;
            WorldToFogPixel(position, mapOffset, mapResolution, mapSize, out x, out y);
            return FogToWorld(new Vector2(x + 0.5f, y + 0.5f), mapOffset, mapResolution, mapSize);
        }
    }
}
