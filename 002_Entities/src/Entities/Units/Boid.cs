/*
 * Spreads idle units apart. Each physics step, an idle unit adds up pushes away from idle
 * neighbours on the Mask.AirUnit layers. It then moves toward a point one unit along that sum, at
 * one unit per second. Units whose Movable is not idle neither move here nor push others.
 */
using Entities.Components;
using Pathfinding;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using Placeables;

namespace Entities.Units
{
    public class Boid : MonoBehaviour
    {
        /// <summary>
        /// Overlap buffer: at most 24 colliders, the unit's own included, are looked at per step.
        /// </summary>
        private Collider2D[] Boids = new Collider2D[24];
        private Movable _movable;

        private Rigidbody2D _rb;

        private int _boidCount;
        /// <summary>
        /// Neighbour search radius. Start replaces it with three times the Base soft collision
        /// distance when a Base exists.
        /// </summary>
        private float _shiftDistance = 2f;
        private Vector3 _shiftDirection;
        private Vector3 _shiftPosition;

        public Movable Movable
        {
            get
            {
                if (_movable == null)
                {
                    _movable = GetComponent<Movable>();
                }

                return _movable;
            }
        }
        public Rigidbody2D Rb
        {
            get
            {
                if (_rb == null)
                {
                    _rb = GetComponent<Rigidbody2D>();
                }
                return _rb;
            }
        }
        public void Start()
        {
            if (GetComponent<Base>() != null)
            {
                _shiftDistance = GetComponent<Base>().CollisionSoftDistance() * 3.0f;
            }
        }
        
        private bool ShouldShift()
        {
            return Movable.State == MovableState.Idle;
        }

        public void FixedUpdate()
        {
            if (ShouldShift())
            {
                _calculateShiftPosition();
            
                // The same step-limited point is written to Movable.ProjectedPosition and given to
                // Rigidbody2D.MovePosition.
                Movable.ProjectedPosition = Vector2.MoveTowards(this.transform.position, _shiftPosition, 1 * Time.fixedDeltaTime);
                Rb.MovePosition(Movable.ProjectedPosition);
            }
        }

        private void _calculateShiftPosition()
        {
            _boidCount = Physics2D.OverlapCircleNonAlloc(this.transform.position, _shiftDistance, Boids, MaskExtensions.GetMask(Mask.AirUnit));

            _shiftPosition = transform.position;
            _shiftDirection = Vector2.zero;

            for (var i = 0; i < _boidCount; i++)
            {
                var collider2D = Boids[i];
                var difference = this.transform.position - collider2D.transform.position;

                if (collider2D.GetComponent<Boid>() == this || collider2D.GetComponent<Movable>().State != MovableState.Idle)
                    continue; //!!!Movables on Move or Patrol primary should not add to boid shift!
                
                    //only shift when other object is idle
                if (difference.magnitude < 0.15f) difference = Random.insideUnitCircle;

                // Closer neighbours push harder: with radius 2, one at distance 0.5 adds weight
                // 1.5 and one at 1.5 adds 0.5. Neighbours nearer than 0.15 push in a random
                // direction.
                if (difference.magnitude < _shiftDistance)
                {
                    _shiftDirection += difference.normalized * (_shiftDistance - difference.magnitude);
                }
            }
            
            // A sum of length about 0.32 or less leaves the target at the current position, so
            // small imbalances cause no drift. Otherwise the target lies one unit away, whatever
            // the sum's size.
            if (_shiftDirection.sqrMagnitude > 0.1f)
                _shiftPosition = this.transform.position + _shiftDirection.normalized;
        }

    }
}
