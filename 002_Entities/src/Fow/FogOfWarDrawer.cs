/*
 * Base for fog-of-war renderers: Initialise stores the map geometry, derives pixel density and
 * pixel count, then calls the OnInitialise hook, and Draw passes each shape as a circle to the
 * subclass's DrawCircle.
 */
using System;
using UnityEngine;

namespace Fow
{
    [Serializable]
    public abstract class FogOfWarDrawer
    {
        protected int MapPixelCount;
        protected Vector2 MapResolution;
        protected float MapSize;
        protected Vector2 MapOffset;
        protected float MapPixelSize;

        public virtual void Initialise(float mapSize, Vector2 mapOffset, Vector2 mapResolution)
        {
            MapSize = mapSize;
            MapOffset = mapOffset;
            MapResolution = mapResolution;
            // Pixels per world unit along the longer axis, e.g. a 128x64 resolution over size 32
            // gives 4.
            MapPixelSize = Mathf.Max(mapResolution.x, mapResolution.y) / mapSize;
            MapPixelCount = (int)mapResolution.x * (int)mapResolution.y;
            OnInitialise();
        }

        protected virtual void OnInitialise() { }

        public void Draw(FogOfWarShape shape, int fogGroup, FogOfWar.UnfogDelegate unfogDelegate)
        {
            DrawCircle(shape as FogOfWarShapeCircle, fogGroup, unfogDelegate);
        }

        protected abstract void DrawCircle(FogOfWarShapeCircle shape, int fogGroup, FogOfWar.UnfogDelegate unfogDelegate);
    }
}
