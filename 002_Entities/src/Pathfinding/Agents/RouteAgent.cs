using System;
using System.Collections.Generic;
using System.Linq;
using AI.Commands;
using Assets.Scripts.AI.Move;
using Entities;
using Entities.Components;
using UnityEngine;
using Map = Maps.Map;

namespace Pathfinding.Agents
{
    /// <summary>
    /// Steers a movable along a route of waypoints, resolving bumps by waiting, stopping, stepping
    /// around or repathing, and giving up after repeated failed repaths.
    /// </summary>
    public class RouteAgent : MovementAgent, IRouteIterator, IRouteMovementAgent
    {
        public bool DoDebug = false;
        private Route _route;
        private float _repathTime = 0;
        public string DecidingFrom;

        private Vector2 _destination;
        private bool _hard = true;
        private float _waitFor;
        private float _waitingFor;
        private bool _repathedWithNoWait;
        private int _repathTryCount;
        private int _prependAtWaypoint;
        private float _processingTime;
        private float _hardDistance;

        public Route Route
        {
            get => _route;
            // Every assignment, including null in Finish, calls Movable.Decide before the field
            // changes, so the movable re-decides whenever the route is swapped or dropped.
            private set {
                DecidingFrom = "RouteSet";
                Movable.Decide();
                _route = value;
            }
        }
        
        public int Waypoint { get; set; }

        public override Vector2 Destination
        {
            get => _destination;
            set
            {
                _destination = value;
                // A new route is built toward the destination with a zero offset and zero range,
                // and the path request is sent at once.
                Route = new Route(new AreaConfig(_destination, Vector2.zero, 0));
                CalculatePath(Route);
            }
        }

        NavGraph _usedGraph { get => AstarPath.active.data.graphs[0]; }

        /// <summary>
        /// Basic logic to init unit from attack/steal/follow/collect
        /// We do not create new route, this means we need to be prepared with the route
        /// </summary>
        /// <param name="route"></param>
        public void Init(Route route)
        {
            _prependAtWaypoint = 0;
            Route = route;
            CalculatePath(Route);
        }

        public void Start()
        {
            _hardDistance = Movable.GetComponent<Placeables.Base>().CollisionHardDistance();
        }

        public void FixedUpdate()
        {
            if (!Active)
                return;

            // The reach check runs before the processing, waiting and panic early returns, so a
            // unit that arrives while busy still finishes that same tick.
            if (Route != null && Route.MoveConfig.HasReached(Base))
            {
                Finish(true);
                return;
            }

            // Having this out of state processing, because we want to get the job done
            if (Movable.State == MovableState.Processing) return;

            // The processing timer is cleared on every tick that gets past the processing check.
            _processingTime = 0;


            if (Movable.State == MovableState.Waiting)
            {
                // Moving this out of state processing to give check in next frame for possibility NOT to wait
                _waitingFor += Time.fixedDeltaTime;

                // Waiting ends only once the accumulated time strictly exceeds the requested wait;
                // with a 0.5 wait and a 0.02 step that takes 26 ticks.
                if (_waitingFor > _waitFor)
                {
                    _waitFor = 0;
                    _waitingFor = 0;
                    Movable.Resume();
                }

                return;
            }

            if (Movable.State == MovableState.Panicked)
            {
                return;
            }

            if (Route == null || !Route.Valid())
            {
                Finish(false);
                return;
            }

            // If the projected position no longer fits the graph node, a repath is requested and
            // nothing else happens this tick.
            if (!CheckWalkability(Movable.ProjectedPosition))
            {
                _repath();
                return;
            }

            // A moving target is followed by appending its new position to the route;
            // simplification is skipped while a hard collision is active.
            if (Route.MoveConfig.ChangedPosition())
            {
                if (!Route.MoveConfig.HasReached(Base))
                {
                    Route.Append(Route.MoveConfig.GetPosition(Base));
                    if (!Movable.HasCollisionHard()) Route.Optimize(Movable, this);
                    Movable.NextPosition = CurrentWaypoint();
                }
            }

            // Skip if moving
            if (Movable.Moving) return;

            if (Movable.State != MovableState.Deciding) return;

            // Continue to move with target if we don't have a position, but some target and the gap isn't small
            // This may be usable in more scenarios
            if (Movable.ProjectedPosition - CurrentWaypoint() is var waypointDistance && waypointDistance.sqrMagnitude > 0.05f)
            {
                Movable.Move(CurrentWaypoint());
            }

            // Distance check so we don't bunch on final target - we check NEXT to prevent missing last one
            else if (!IsAtLastWaypoint())
            {
                if (DoDebug) Debug.Log("Reached waypoint " + Waypoint);
                    
                Movable.Move(NextWaypoint());
            }

            // We  have reached it
            else
            {
                // If we have the waypoint, we append to route new waypoint and set it for movable as next position
                if (Route.MoveConfig.AttachWaypoints() && Route.MoveConfig.IsSatisfiable(Base) && !Route.MoveConfig.HasReached(Base))
                {
                    Route.Append(Route.MoveConfig.GetPosition(Base));
                    if (!Movable.HasCollisionHard()) Route.Optimize(Movable, this);
                    Movable.NextPosition = CurrentWaypoint();
                }

                // We are done with this Moveconfig-- Ask it if it was done successfully - probably redundant second check
                else Finish(Route.MoveConfig.HasReached(Base));
            }
        }

        /// <summary>
        /// Clears the route and the repath counters before the base class runs, so a later Init
        /// starts with no carried-over failures.
        /// </summary>
        public override void Finish(bool success)
        {
            Route = null;
            _repathedWithNoWait = false;
            _repathTryCount = 0;
            Movable.ResetCollisions();
            base.Finish(success);
        }

        public override Vector2 CurrentWaypoint()
        {
            return GetRoute().Current(this);
        }

        public override Vector2 NextWaypoint()
        {
            // Simplification runs before the index moves forward, so it sees the route as it stood
            // at the previous waypoint.
            if(!Movable.HasCollisionHard()) Route.OptimizeNext(Movable, this);
            Waypoint++;
            return GetRoute().Current(this);
        }

        public Route GetRoute()
        {
            return Route;
        }

        public bool IsAtLastWaypoint()
        {
            return GetRoute().IsLast(this);
        }

        protected ABPath GetPath(Route route)
        {
            return GetPath(route, Movable.ProjectedPosition);
        }
        protected ABPath GetPath(Route route, Vector3 startingPoint)
        {
            // Both the traversal provider and the node constraint come from the movable, so each
            // unit can search with its own graph rules.
            ABPath p = ABPath.Construct(startingPoint, route.MoveConfig.GetPosition(GetComponent<Placeables.Base>()));
            // This is how we can support individual unit movement on different graphs
            p.traversalProvider = Movable.TraversalProvider;
            p.nnConstraint = Movable.TraversalProvider.Constraint;
            return p;
        }

        /// <summary>
        /// Calculates path and sends vectors to unit as target waypoints to go through.
        /// </summary>
        /// <param name="route"></param>
        public void CalculatePath(Route route)
        {
            CalculatePath(route, _onPathStandard);
        }

        /// <summary>
        /// Calculates path and sends vectors to unit as target waypoints to go through.
        /// </summary>
        public void CalculatePath(Route route, OnPathDelegate pathDelegate = null)
        {
            // This checks the route already stored in Route, not the argument, so Route must be
            // set before this overload is called.
            if (Route.MoveConfig.GetPosition(GetComponent<Placeables.Base>()).magnitude < 0.05)
            {
                Finish(true);
                return;
            }

            Route = route;
            // This is resolved by delegate functions
            CalculatePath(GetPath(Route), pathDelegate);
        }

        public void CalculatePath(ABPath path, OnPathDelegate pathDelegate = null)
        {
            // Setup the delegate so we are sure we are not nulling the standard implementation of calculatePath
            if (pathDelegate == null) throw new ArgumentNullException(nameof(pathDelegate));
            // Custom graph, 2 tags avoided - needs to be unwalkable
            Movable.CheckStartingPosition(true);
            // This is setting the unit into processing mode - all checks turned off but processing (attacking)
            Movable.Process();
            Movable.GetComponent<Seeker>().StartPath(path, pathDelegate);
        }
        
        private void _onPathStandardRepath(Path path)
        {
            _onPathStandard(path);
        }

        private void _onPathStandard(Path path)
        {
            DecidingFrom = "StandardPath";
            Movable.Decide();

            if (Route == null) return;
            // Failed searches retry through _repath until ten consecutive errors; a success resets
            // the counter to zero.
            if (path.error)
            {
                if (_repathTryCount >= 10)
                {
                    Finish(false);
                }
                else
                {
                    _repath();
                }

                return;
            }

            _repathTryCount = 0;

            // First is always current position, we need only waypoints next
            path.vectorPath.RemoveAt(0);
            
            // If last tile is blocked we will go to nearest walkable, so we remove it
            if (!GetComponent<Placeables.Base>().FitsOnPosition(path.vectorPath[path.vectorPath.Count - 1], -1, -0.05f))
            {
                path.vectorPath.RemoveAt(path.vectorPath.Count - 1);
            }
            
            // We were already on appointed tile, let's terminate
            if (path.vectorPath.Count == 0)
            {
                Finish(true);
            }
            else
            {
                Route.Replace(path.vectorPath);
                Waypoint = 0;
                
                if(DoDebug) Debug.Log("REpath with force collision " + Movable.ForceCollisionCheck);
                Movable.ForceCollisionCheck = false;

                _routeChanged();
            }
        }

        public bool CheckWalkability(Vector3 position)
        {
            float distance = _hardDistance;
            // For 0.1 seconds after a repath the allowed clearance shrinks to 80 percent, which
            // keeps the new path from failing this check at once.
            if (_repathTime + .1f > Time.time)
            {
                distance *= .8f;
            }
            var node = _usedGraph.GetNearest(position).node;
            if (node == null) return false; // No node what the hell? Dragon land?
            
            // The position is walkable when the node radius covers the hard distance minus the gap
            // to the node centre; radius 0.5, distance 0.6 and a 0.2 gap gives 0.5 >= 0.4, so it
            // passes.
            return node.Radius >=  distance - Vector2.Distance(position, (Vector3) node.position);
        }
        
        /// <summary>
        /// Returns shadow position that is already at distance from Movable that it COULD be in given time.
        /// That's great to this estimation that gives us something fuzzy - strict checks don't work, because we have no granularity for offsets
        /// </summary>
        /// <param name="time">Time in the future</param>
        /// <returns></returns>
        public Vector2 GetShadowPositionInTime(float time)        
        {
            // The distance travelled is speed times time, and it is scaled again by the hard
            // collision distance in GetShadowPosition, so the result is fuzzy on purpose.
            float distanceModifier = Movable.SpeedAttribute.GetModifiedValue() * time;

            return GetShadowPosition(distanceModifier);
        }

        /// <summary>
        /// Returns shadow position that is already at distance from Movable that it COULD be in.
        /// NOTE - This is fuzzy check.
        /// </summary>
        /// <returns></returns>
        public Vector2 GetShadowPosition(float distanceModifier)
        {
            float checkDistance = Movable.GetComponent<Placeables.Base>().CollisionHardDistance() * distanceModifier;
            return (Vector2) Movable.GetComponent<Placeables.Base>().transform.position + GetShadowOffset(checkDistance);
        }
        /// <summary>
        /// This method returns offset between the position of this.actor and it's shadow position.
        /// </summary>
        /// <param name="checkDistance"></param>
        /// <returns>offset Vector2 position in which he'll be eventually placed</returns>
        public Vector2 GetShadowOffset(float checkDistance = 1f)
        {
            Vector2 offset = Vector2.zero;
            Vector2 currentPos = Movable.ProjectedPosition; // Projected pos is either pos or what we have in the nodes
            if (Route != null && Route.Path.Count > 0)
            {
                var waypoint = Waypoint;
                // Walks forward along the waypoints until the distance budget is used up or the
                // route ends; with waypoints 1 and 3 units away and a budget of 2, the offset ends
                // 1 unit along the second leg.
                while (checkDistance > 0.01f && waypoint <= Route.Path.Count - 1)
                {
                    var indexPosition = (Vector2) Route.Path[waypoint];
                    var lenToNextPoint = indexPosition - currentPos;
                    var offsetValue = Mathf.Min(lenToNextPoint.magnitude, checkDistance);
                    checkDistance -= offsetValue;
                    offset += lenToNextPoint.normalized * offsetValue;
                    currentPos = indexPosition;
                    waypoint++;
                }
            }

            return offset;
        }
        /// <summary>
        /// Returns the first point after the current waypoint that the unit fits on, checking at
        /// most about eleven points, and 0 when none is found.
        /// </summary>
        private int _findEmptyRoutePoint()
        {
            var toCheckIndex = Waypoint;
            while (toCheckIndex < Route.Path.Count - 1)
            {
                toCheckIndex++;
                if (Movable.GetComponent<Placeables.Base>().FitsOnPosition(Route[toCheckIndex], -1, 0f))
                {
                    return toCheckIndex;
                }
                // The loop gives up once it has scanned more than ten points past the current
                // waypoint, which bounds the cost on long routes.
                if (toCheckIndex - Waypoint > 10) break; 
            }

            return 0;
        }

        /// <summary>
        /// Repathing is MANDATORY to happen - but time frame is very short.
        /// </summary>
        public bool Repath()
        {
            return _repath();
        }
        private bool _repath()
        {
            if(DoDebug) Debug.Log("Starting repath request");
            
            if (Route == null)
                return false;
            _repathTime = Time.time;
            if (Route.MoveConfig.GetPosition(Base).sqrMagnitude < 0.05f)
            {
                return false;
            }

            // Past ten tries repathing is refused, and the caller goes on to its next fallback,
            // which may be panic.
            if (_repathTryCount > 10)
            {
                return false;
            }

            // May be zero for first try
            if (_repathTryCount * 0.25f > 0.1f && _repathedWithNoWait)
            {
                if(DoDebug) Debug.Log(" I am actually starting a wait for " + _repathTryCount * 0.25f) ;
                _waitForTime(_repathTryCount * 0.25f);
                _repathedWithNoWait = false;
                return true;
            }

            _repathedWithNoWait = true;
            Movable.ForceCollisionCheck = true;
            CalculatePath(GetPath(Route), _onPathStandardRepath);
            // The counter goes up only when a path request is actually sent, not when the call
            // just waits.
            _repathTryCount++;
            return true;
        }

        public override void Reset()
        {
            Active = false;
        }

        public void OnDrawGizmos()
        {
            // Draws whole route with colors
            var i = 0;
            if (Route == null) return;
            var ems = Map.Default.GetComponent<SpatialGrid>();
            foreach(Vector3 node in Route.Path)
            {
                if (((Vector2) node - CurrentWaypoint()).sqrMagnitude < 0.1f)
                {
                    Gizmos.color = Color.white;
                } else Gizmos.color = Color.blue;

                if (ems.EMS.Fit(EntityId, (Vector2) node, Base.CollisionHardDistance()) != null)
                {
                    Gizmos.color = Color.red;
                }

                Gizmos.DrawWireSphere(node, 0.1f);
                i++;
                Gizmos.color = Color.blue;
                if (_route.Path.Count > i)
                {
                    Gizmos.DrawLine(node, _route.Path[i]);
                }
            }
        }

        /// <summary>
        /// Tries wait, then stop, then avoid; returns true, meaning resolved, when the obstacle is
        /// missing, inactive or dead.
        /// </summary>
        public override bool ResolveCollisionSoft(Movable obstacle)
        {
            _hard = true;
            
            if (obstacle == null || !obstacle.GetComponent<Entity>().Active || !obstacle.GetComponent<Entity>().IsAlive) return true;
            
            if (Route == null)
            {
                Debug.LogWarning("I resolved collision because i had no route");
                Finish(success:false);
                return false;
            }

            if (_wait(obstacle))
            {
                if (DoDebug) Debug.Log("wait");
                return true;
            }
            if (_stop(obstacle))
            {
                if (DoDebug) Debug.Log("stop");
                return true;
            }
            if (_avoid(obstacle))
            {
                if (DoDebug) Debug.Log("avoiding");
                return true;
            }

            return false;
        }

        // Should work with TVs and houses
        public override bool ResolveCollisionHard(Movable obstacle)
        {
            _hard = true;

            if (_wait(obstacle))
            {
                if(DoDebug) Debug.Log("wait");

                return true;
            }
            
            if (_avoid(obstacle))
            {
                if(DoDebug) Debug.Log("avoiding");
        
                return true;
            }

            if (_repath())
            {
                if(DoDebug) Debug.Log("repathing");

                return true;
            }
            
            if (DoDebug) Debug.Log("panciking");
            Movable.Panic();
            Finish(false);
            
            return false;
        }
        public override bool ResolveCollisions () {

            if (_repath())
            {
                if(DoDebug) Debug.Log("repathing");

                return true;
            }
            return false;
        }

        private bool _stop(Movable obstacle)
        {
            // Because of this early return the obstacle is never Idle below, so the Idle branch
            // that follows cannot run.
            if (obstacle.State == MovableState.Idle || obstacle.State == MovableState.Waiting) return false;
            
            // Last two waypoints
            if (obstacle.State == MovableState.Idle && Route.Path.Count > 0 && Vector2.Distance(Route.Last(), Movable.ProjectedPosition) < 2)
            {
                if (Route.MoveConfig.IsSatisfiable(Base))
                {
                    return false;
                }
                
                
                var time = WillIntersectIn(obstacle);
                if (time > 0.1f)
                {
                    return false;
                }
                

                Finish(success: Route.MoveConfig.HasReached(Base));
                return true;
            }
            
            // Already at the goal: finish only if contact is due within 0.1 seconds, otherwise
            // leave it to the later steps.
            if (Route.MoveConfig.HasReached(Base))
            {
                var time = WillIntersectIn(obstacle);
                if (time > 0.1f)
                {
                    return false;
                }
                
                Finish(success:true);
                return true;
            }
            return false;
        }

        public void WaitForTime(float time)
        {
            _waitForTime(time);
        }

        private void _waitForTime(float time)
        {
            // We can wait - there may appear other task meanwhile
            if (Movable.State != MovableState.Moving && Movable.State != MovableState.Deciding) return;
            _waitFor = time;
            _waitingFor = 0;
            Movable.Wait();
        }

        private bool _wait(Movable obstacle)
        {
            // Let's wait if obstacle will precede us on our route
            if (obstacle.State == MovableState.Idle || obstacle.State == MovableState.Waiting)
            {
                return false;
            }

            // Use angular difference in velocity to determine the chance to intersect - if obstacle is going the back of our, let's go!;
            float angularDifferenceVelocities = 1;
            if (Movable.Direction != Vector2.zero && obstacle.Direction != Vector2.zero)
            {
                angularDifferenceVelocities = Vector2.Dot(Movable.Direction, obstacle.Direction);
            }
            
            // If we don't have an obstacle let's move, don't check next waypoint if it could be
            
            GridEntity gridEntity = null;
            if(_hard) gridEntity = SpatialGrid.Default.EMS.Fit(EntityId, Movable.ProjectedPosition, (Base.CollisionHardDistance()));
            else gridEntity = SpatialGrid.Default.EMS.Fit(EntityId, Movable.ProjectedPosition, (Base.CollisionHardDistance()));
            
            // When another entity already overlaps our projected position, waiting does not apply
            // and the caller moves on to its next option.
            if (gridEntity != null)
            {
                return false;
            }
            
            // We are moving in the same direction - they're before us, but they stop = let's check
            // Cos it doesn't even matter, if we don't go to the same direction,
            // They won't wait for us, if we don't wait for them and we end up bumping into each other
            if (angularDifferenceVelocities > 0)
            {
                var time = WillIntersectIn(obstacle);
                if (time > 0.1f)
                {
                    _waitForTime(time);
                    return true;
                }
            }

            return false;
        }

        public float WillIntersectIn(Movable obstacle)
        {
            // Checks at 0.4, 0.6 and so on up to 1.6 seconds whether the obstacle's predicted
            // position comes within the summed hard distances of ours, and returns the first such
            // time, or 0.
            if(obstacle.State == MovableState.Idle) return 0;
            
            var checkDistanceHalf = obstacle.GetComponent<Placeables.Base>().CollisionHardDistance() + Base.CollisionHardDistance();
            for (int i = 2; i <= 8; i += 1)
            {
                // Plus distance of 0.2 sec along the path of Both units
                // We count with in-game positions independent to waypoints, which rely on grid barriers
                var time = (i * 0.2f);
                // Assumes the obstacle also has a RouteAgent; without one this call throws.
                var otherPosition = obstacle.GetComponent<RouteAgent>().GetShadowPositionInTime(time);

                if ((otherPosition - Position).magnitude < checkDistanceHalf)
                {
                    return time;
                }
            }

            return 0;
        }

        private bool _avoid(Movable obstacle)
        {
            // Avoidance is tried only against an obstacle coming toward us (negative dot product)
            // or one that stands still.
            if (Vector2.Dot(Movable.Direction, obstacle.Direction) < 0 || obstacle.State == MovableState.Idle)
            {
                return _resolveByAvoiding(obstacle.GetComponent<Placeables.Base>());
            }
        
            return false;
        }   
    
        private bool _resolveByAvoiding(Placeables.Base obstacle)
        {
            // We'll actually check for good empty point along the path
            int newIndex = _findEmptyRoutePoint();
            // Index 0 means no fitting point was found ahead; this also excludes point 0 itself.
            if (newIndex == 0) return false;
            
            Vector2 firstNewPoint = Route[newIndex];
            int sign = 1;
            if (Vector2.SignedAngle(_dirToObstacle(obstacle), Route[newIndex] - Movable.GetComponent<Placeables.Base>().ProjectedPosition ) > 0) {
                sign *= -1;
            }
            
            float anglePath = Vector2.Angle(_dirToActor(obstacle), firstNewPoint - obstacle.GetComponent<Placeables.Base>().ProjectedPosition);

            List<Vector3> currentPoints = new List<Vector3>();

            // First tries the short way round at a third of the angle, then the other side with a
            // third of the remaining angle.
            if (_calculateAvoidancePath(obstacle, sign,  (anglePath * (0.33f)), currentPoints)
                || _calculateAvoidancePath(obstacle,  -sign, (360-anglePath)  * (0.33f), currentPoints ))
            {
                Route.Prepend(currentPoints, newIndex);
                Waypoint = 0;
                
                DecidingFrom = "Avoidance";
                Movable.Decide();
                // Let the obstacle wait while we pass
                obstacle.GetComponent<RouteAgent>().WaitForTime(0.2f); 

                _routeChanged();
                return true;
            }

            return false;
        }

        private bool _checkWalkableNode(Vector2 position)
        {
            // A zero position is treated as not walkable, and so is any point outside the map
            // bounds.
            if (position.sqrMagnitude > 0)
            {
                if (Map.Default.Bounds.Contains(position))
                {
                    NavGraph graph = AstarPath.active.data.graphs[0];
                    return graph.GetNearest(position).node.Walkable;
                }
            }

            return false;

        }
    
        // Calculate points with obstacle = optimal points for pathing around immovable unit
        private bool _calculateAvoidancePath(Placeables.Base obstacle, int sign, float angle, List<Vector3> points)
        {
            points.Clear();
            var angleSimplified = 15;
            // Steps of 15 degrees; an angle of 50 gives Ceil 4 and so three points at 15, 30 and
            // 45 degrees around the obstacle.
            var angleModified = Mathf.Ceil(angle / angleSimplified);

            for (int i = 1; i < angleModified; i++)
            {
                var avoidancePosition = obstacle.ProjectedPosition + (Vector2)(Quaternion.Euler(0,0,angleSimplified * sign * i) * _dirToActor(obstacle) * _avoidanceDistance(obstacle));

                // If we would go to unwalkable node - we don't do this avoidance bullshit
                if (!_checkWalkableNode(avoidancePosition))
                {
                    return false;
                }

                GridEntity gridEntity = null;
                if(_hard) 
                {
                    gridEntity = SpatialGrid.Default.EMS.Fit(EntityId, avoidancePosition, (Base.CollisionHardDistance()));
                }
                else 
                {
                    gridEntity = SpatialGrid.Default.EMS.Fit(EntityId, avoidancePosition, (Base.CollisionHardDistance()));
                }

                if (gridEntity != null)
                {
                    return false;
                }

                points.Add(avoidancePosition);
            }

            return true;
        }   

        // Direction from the obstacle
        private Vector2 _dirToObstacle(Placeables.Base obstacle)
        {
            return (obstacle.ProjectedPosition - Movable.ProjectedPosition).normalized;
        }    

        // Direction from actor
        private Vector2 _dirToActor(Placeables.Base  obstacle)
        {
            return (Movable.ProjectedPosition - obstacle.ProjectedPosition).normalized;
        }

        private float _avoidanceDistance(Placeables.Base obstacle)
        {
            // The two hard collision distances plus a 0.15 margin.
            return Movable.GetComponent<Placeables.Base>().CollisionHardDistance() + obstacle.GetComponent<Placeables.Base>().CollisionHardDistance() + 0.15f;
        }

        private void _routeChanged()
        {
            Movable.Decide();
        }
    }
}
