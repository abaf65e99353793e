/*
 * Bar on the Health layer that always uses its first foreground sprite.
 */
using Utils;

namespace Entities.Elements
{
    public class TimeBar : BarBase
    {
        protected override RenderingLayer RenderingLayer { get { return RenderingLayer.Health; } }
    }
}
