/*
 * Health bar on the Health layer; sprite 2 below 0.33 fill, 1 below 0.66, otherwise 0.
 */
using Utils;

namespace Entities.Elements
{
    public class HealthBar : BarBase
    {
        protected override RenderingLayer RenderingLayer { get { return RenderingLayer.Health; } }

        protected override int SpriteIndexForPercentage(float percentage)
        {
            if (percentage < 0.33f)
            {
                return 2;
            }

            return percentage < 0.66f ? 1 : 0;
        }
    }
}
