/*
 * Gives a placeable a sight-blocking shape when its own layer is not already part of the
 * ground-sight mask. Awake copies the size of its own Collider2D, or of its Base's collider, onto
 * a child object named "SB" on the ground-sight-block layer. OnEnable and OnDisable switch that
 * child on and off with the component. Both then invalidate every FogOfWarUnit whose collider lies
 * within 12 units, so nearby fog-of-war views recompute around the change.
 */
using Fow;
using UnityEngine;
using Utils;

namespace Placeables.Components
{
    public class SightBlocker : MonoBehaviour
    {
        private GameObject _sightBlocker;
        private void Awake()
        {
            var sightMask = Mask.GroundSight.GetMask();
            // OR-ing the layer's bit into the mask leaves the mask unchanged only when that bit is
            // already set. In that case the object is already in the ground-sight mask and no
            // child is made.
            var blocksLayer = (sightMask | (1 << gameObject.layer)) == sightMask;

            if (blocksLayer)
            {
                return;
            }

            var mainCollider = GetComponent<Collider2D>();

            if (mainCollider == null)
            {
                var placeableBase = GetComponent<Base>();
                if (placeableBase != null)
                {
                    mainCollider = placeableBase.BaseCollider;
                }
                else
                {
                    Debug.LogWarningFormat(
                        "Placable \"{0}\" has block sight true, but has no base and no collider?!?", 
                        name);
                }
            }

            if (mainCollider == null)
            {
                return;
            }

            // The child is placed under this transform with worldPositionStays false, so it shares
            // the object's position and rotation.
            _sightBlocker = new GameObject {name = "SB", layer = ObjectLayer.GroundSightBlock.GetGameObjectLayer() };
            _sightBlocker.transform.SetParent(transform, false);

            // Only box, circle and polygon shapes are copied. Any other collider type leaves the
            // child without a collider.
            if (mainCollider is BoxCollider2D)
            {
                var collider = _sightBlocker.AddComponent<BoxCollider2D>();
                collider.size = ((BoxCollider2D) mainCollider).size;
            }

            if (mainCollider is CircleCollider2D)
            {
                var collider = _sightBlocker.AddComponent<CircleCollider2D>();
                collider.radius = ((CircleCollider2D) mainCollider).radius;
            }

            if (mainCollider is PolygonCollider2D)
            {
                var collider = _sightBlocker.AddComponent<PolygonCollider2D>();
                collider.points = ((PolygonCollider2D) mainCollider).points;
            }

            if (_sightBlocker != null)
            {
                // Awake can run while the component is disabled, so the child starts in the
                // component's current enabled state.
                _sightBlocker.SetActive(enabled);
            }
        }

        private void OnEnable()
        {
            if (_sightBlocker != null)
            {
                _sightBlocker.SetActive(true);
            }

            InvalidateFoW();
        }

        private void OnDisable()
        {
            if (_sightBlocker != null)
            {
                _sightBlocker.SetActive(false);
            }

            InvalidateFoW();
        }

        private void InvalidateFoW()
        {
            // All colliders within a fixed 12-unit radius of this object's position are checked
            // for a FogOfWarUnit.
            foreach (var collider in Physics2D.OverlapCircleAll(transform.position, 12f))
            {
                var view = collider.GetComponent<FogOfWarUnit>();
                if (view != null)
                {
                    view.Invalidate();
                }
            }
        }
    }
}
