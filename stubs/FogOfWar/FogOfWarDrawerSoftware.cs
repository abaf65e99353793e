// Stand-in for the fog-of-war package: the software drawer, which computes a viewer's visible fog pixels on the CPU.
using UnityEngine;

namespace Fow
{
    /// <summary>
    /// Unfogs the pixels around a circle shape's eye (its EyePosition plus Offset, in world units) out
    /// to its radius, where the shape's line-of-sight cells say they are visible. Each pixel gets the
    /// shape's falloff for its distance divided by the radius; pixels outside the map are skipped.
    /// </summary>
    public class FogOfWarDrawerSoftware : FogOfWarDrawer
    {
        protected override void DrawCircle(FogOfWarShapeCircle shape, int fogGroup, FogOfWar.UnfogDelegate unfogDelegate)
        {
            if (shape == null || shape.VisibleCells == null || unfogDelegate == null || shape.Radius <= 0)
            {
                return;
            }

            // The cell grid of the shape, laid out as the shape lays it out.
            int size = Mathf.RoundToInt(shape.Radius);
            int diameter = size * 2 + 1;

            Vector2 eye = (Vector2)shape.EyePosition + shape.Offset;
            int eyeX, eyeY;
            FogOfWarConversion.WorldToFogPixel(eye, MapOffset, MapResolution, MapSize, out eyeX, out eyeY);

            float pixelRadius = shape.Radius * MapPixelSize;
            int reach = Mathf.CeilToInt(pixelRadius);
            int width = (int)MapResolution.x;
            int height = (int)MapResolution.y;

            for (int dy = -reach; dy <= reach; dy++)
            {
                int y = eyeY + dy;
                if (y < 0 || y >= height)
                {
                    continue;
                }

                for (int dx = -reach; dx <= reach; dx++)
                {
                    int x = eyeX + dx;
                    if (x < 0 || x >= width)
                    {
                        continue;
                    }

                    float normalisedDistance = Mathf.Sqrt(dx * dx + dy * dy) / pixelRadius;
                    if (normalisedDistance > 1f)
                    {
                        continue;
                    }

                    int cellX = Mathf.Clamp(Mathf.RoundToInt(dx / MapPixelSize), -size, size);
                    int cellY = Mathf.Clamp(Mathf.RoundToInt(dy / MapPixelSize), -size, size);
                    int index = (cellY + size) * diameter + cellX + size;
                    if (index < 0 || index >= shape.VisibleCells.Length || !shape.VisibleCells[index])
                    {
                        continue;
                    }

                    unfogDelegate(x, y, shape.GetFalloff(normalisedDistance), fogGroup);
                }
            }
        }
    }
}
