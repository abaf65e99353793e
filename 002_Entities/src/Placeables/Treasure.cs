/*
 * A Placeable that recalculates its elevation and then draws its sprite one order above the
 * ground-blocking object under it. That object is found by a 0.1-radius overlap at its position.
 * With no collider, or nothing found, it uses the base sorting order, and with no SpriteRenderer
 * it returns 0.
 */
using Effects;
using UnityEngine;
using Utils;

namespace Placeables
{
    public class Treasure : Placeable
    {
        public override int UpdateSortingOrder()
        {
            CalculateElevation();

            var renderer = GetComponent<SpriteRenderer>();
            if (renderer != null)
            {
                var collider = GetComponent<Collider2D>();
                if (collider == null)
                {
                    return base.UpdateSortingOrder();
                }

                // The treasure's own collider is disabled during the overlap so the query cannot
                // return the treasure itself.
                collider.enabled = false;
                var parent = Physics2D.OverlapCircle(
                    transform.position, 0.1f, Mask.GroundBlock.GetMask());
                collider.enabled = true;
                if (parent == null)
                {
                    return base.UpdateSortingOrder();
                }

                var parentRenderer = parent.GetComponent<SpriteRenderer>();
                if (parentRenderer != null)
                {
                    // Sitting one above the object underneath keeps the treasure drawn on top of
                    // it.
                    renderer.sortingOrder = parentRenderer.sortingOrder + 1;
                }

                // If the object found has no SpriteRenderer, the current sorting order is kept and
                // returned.
                return renderer.sortingOrder;
            }

            return 0;
        }
    }
}
