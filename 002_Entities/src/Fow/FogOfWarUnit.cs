/*
 * Gives a unit its sight for the fog of war. Register sizes the shape from Sight, adds the unit to
 * FogOfWar.Default, picks its fog group from loyalty and starts a coroutine that periodically
 * forces a new raycast pass. When GetShape is called, the eye position is filled in, and rays are
 * cast only if the unit has moved or was invalidated; the shape then recomputes its visible cells.
 * A zeroed _lastRaycastPosition is the shared signal that the next GetShape must recast.
 */
using System;
using System.Collections;
using System.Linq;
using Services;
using UnityEngine;
using JetBrains.Annotations;
using Assemblies.Common.Enums;
using Entities.Attributes;
using Entities.Components;
using Utils;

namespace Fow
{
    [AddComponentMenu("FogOfWar/FogOfWarUnit")]
    public class FogOfWarUnit : MonoBehaviour
    {
        private const float UpdateRaycastSometimesInterval = 1f;

        [SerializeField] public Sight Sight = new Sight(8);
        [Header("Shape")] public Vector2 offset = Vector2.zero;
        public Texture2D texture;

        [Header("Line of Sight")]
        public LayerMask lineOfSightMask = 0;

        public float lineOfSightPenetration;
        public bool antiFlicker = false;
        public int FogGroup;
        
        private Elevated _elevated;
        readonly FogOfWarShape _shape = new FogOfWarShapeCircle(1);
        Vector2 _lastRaycastPosition = Vector2.zero;
        private Coroutine _updateShapeCoroutine;
        /// <summary>
        /// One blocking distance per ray; the 6° minimum step means at most 60 entries are written
        /// per pass.
        /// </summary>
        float[] collisions = new float[61];

        /// <summary>
        /// Air units are blocked by the AirBlock mask and ground units by GroundSight; any other
        /// layer throws. A penetration of 1 lets sight reach one unit past a hit.
        /// </summary>
        public static FogOfWarUnit AddTo(GameObject parentObject, Maps.Layer layer, Sight sight)
        {
            var unit = parentObject.AddComponent<FogOfWarUnit>();

            unit.Sight = sight;
            unit.lineOfSightPenetration = 1;
            switch (layer)
            {
                case Maps.Layer.Air:
                    unit.lineOfSightMask = Utils.Mask.AirBlock.GetMask();
                    break;
                case Maps.Layer.Ground:
                    unit.lineOfSightMask = Utils.Mask.GroundSight.GetMask();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return unit;
        }

        void OnDestroy()
        {
            if (FogOfWar.Default != null) FogOfWar.Default.DeregisterUnit(this);
        }

        [UsedImplicitly]
        public void RegisterPlayer(Player player)
        {
            Register();
        }

        public void OverrideEntityRadius(float radius)
        {
            _shape.SetRadius(radius);
        }

        public void Register()
        {
            _shape.SetRadius(Sight.GetModifiedValue());

            if (FogOfWar.Default != null) FogOfWar.Default.RegisterUnit(this);

            var loyalty = GetComponent<Loyal>();
            if (loyalty != null && loyalty.Player != null)
            {
                // Units of the active player or its allies, or any unit when there is no
                // PlayerManager, share group 0.
                if (loyalty.Player.Active || PlayerManager.Default == null ||
                    PlayerManager.Default.GetRelationBetweenActiveAnd(loyalty.Player) == Relation.Ally)
                {
                    FogGroup = 0;
                }
                else
                {
                    // Each other inactive player gets its own group, one plus its index in name
                    // order, e.g. the second name alphabetically gets 2.
                    FogGroup = PlayerManager.Default.GetAllPlayers().Where(x => !x.Active).OrderBy(x => x.PlayerName)
                        .ToList().IndexOf(loyalty.Player) + 1;
                }
            }

            _lastRaycastPosition = Vector2.zero;
            // Stopping the old coroutine first keeps repeated registration from running several
            // refresh loops; none is started on an inactive object, where Unity cannot start one.
            if (_updateShapeCoroutine != null) StopCoroutine(_updateShapeCoroutine);
            _updateShapeCoroutine = gameObject.activeInHierarchy ? StartCoroutine(UpdateShapeSometimes()) : null;
            _elevated = GetComponent<Elevated>();
        }

        IEnumerator UpdateShapeSometimes()
        {
            yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(0, UpdateRaycastSometimesInterval)); //Try to desync them all
            Invalidate();
            while (true)
            {
                // Waits 1 to 1.1 real seconds, unaffected by time scale, between forced refreshes.
                yield return new WaitForSecondsRealtime(UpdateRaycastSometimesInterval +
                                                        UpdateRaycastSometimesInterval * UnityEngine.Random.Range(0, 0.1f));
                Invalidate();
            }
        }

        public void Invalidate()
        {
            _lastRaycastPosition = Vector2.zero;
        }

        public void Deregister()
        {
            if (_updateShapeCoroutine != null) StopCoroutine(_updateShapeCoroutine);
            _updateShapeCoroutine = null;
            if (FogOfWar.Default != null) FogOfWar.Default.DeregisterUnit(this);
        }

        [UsedImplicitly]
        public void SightModified()
        {
            _shape.SetRadius(Sight.GetModifiedValue());
            _lastRaycastPosition = Vector2.zero;
        }

        private void CalculateLineOfSightCells(FogOfWarShape shape)
        {
            // Skips the pass when the unit moved less than 0.2 since the last one; a zeroed
            // position from Invalidate or Register normally forces it.
            if (Vector2.Distance(transform.position, _lastRaycastPosition) < 0.2) return;
            _lastRaycastPosition = transform.position;
            
            var rayOrigin = FogOfWarConversion.SnapWorldPositionToNearestFogPixel(transform.position, FogOfWar.Default.GetMapCenter(), FogOfWar.Default.GetMapSize(), FogOfWar.Default.GetMapDistance());
            
            int size = Mathf.RoundToInt(shape.Radius);

            var rayDirection = new Vector2(0, size);
            var stepAngle = Vector2.Angle(rayOrigin + new Vector2(0, size),
                rayOrigin + new Vector2(1, size));
            // Ray spacing is at least 6°, e.g. a 6° step casts 60 rays from 0° to 354°.
            if (stepAngle < 6)
            {
                stepAngle = 6;
            }

            int i = 0;
            for (float angle = 0f; angle < 360f; angle += stepAngle)
            {
                // Direction of the ray at this angle
                Vector2 direction = Quaternion.Euler(0, 0, angle) * rayDirection;
                // Distance at which the sight is blocked at this angle
                collisions[i] = 10000;

                // Each ray reaches the rounded sight radius; with no blocking hit the 10000 value
                // stays, meaning unblocked.
                var hit = Physics2D.Raycast(rayOrigin, direction, rayDirection.magnitude, lineOfSightMask);
                if (hit.collider != null)
                {
                    var elevated = hit.collider.GetComponent<Elevated>();
                    if (elevated == null)
                    {
                        elevated = hit.collider.transform.GetComponentInParent<Elevated>();
                    }

                    // A hit blocks only when both it and this unit have Elevated and it is at the
                    // same or a higher elevation; the distance is extended by
                    // lineOfSightPenetration.
                    if (elevated != null && _elevated != null)
                    {
                        if (elevated.Elevation >= _elevated.Elevation)
                        {
                            collisions[i] = (rayOrigin - (Vector2)hit.point).magnitude + lineOfSightPenetration;
                        }                        
                    }
                }

                i++;
            }

            shape.ProcessCollisions(collisions, rayDirection, stepAngle);
        }

        private void FillShape(FogOfWarShape shape)
        {
            // The eye is snapped to the nearest fog pixel and converted back to world space,
            // keeping the unit's own y.
            if (antiFlicker)
            {
                shape.EyePosition =
                    FogOfWarConversion.SnapWorldPositionToNearestFogPixel(transform.position,  FogOfWar.Default.GetMapCenter(), FogOfWar.Default.GetMapSize(), FogOfWar.Default.GetMapDistance());
                shape.EyePosition = FogOfWarConversion.FogPlaneToWorld(shape.EyePosition.x, shape.EyePosition.y,
                    transform.position.y);
            }
            else
            {
                shape.EyePosition = transform.position;
            }

            shape.EyePosition += new Vector3(-1, -1, 0);
            shape.Foward =
                transform.forward;
            shape.Offset = offset;
        }

        public FogOfWarShape GetShape()
        {
            // The eye position is filled before the raycast pass; the radius must already be set
            // by Register, SightModified or OverrideEntityRadius.
            FillShape(_shape);
            CalculateLineOfSightCells(_shape);
            return _shape;
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _shape.Radius);
        }
    }

    public static class FogOfWarUtils
    {
        /// <summary>
        /// Signed angle, positive when turning clockwise from from to to: (0,1) to (1,0) gives 90,
        /// and (1,0) to (0,1) gives -90.
        /// </summary>
        public static float ClockwiseAngle(Vector2 from, Vector2 to)
        {
            float angle = Vector2.Angle(from, to);
            if (Vector2.Dot(from, new Vector2(-to.y, to.x)) < 0) angle = -angle;
            return angle;
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            var t = a;
            a = b;
            b = t;
        }
    }
}
