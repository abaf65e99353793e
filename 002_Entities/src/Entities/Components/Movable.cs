/*
 * Moves an entity toward target points by stepping a kinematic Rigidbody2D once per physics tick,
 * plays its move animation, and tracks collisions with nearby units. Move starts a coroutine that
 * advances ProjectedPosition toward NextPosition at the Speed attribute's rate and snaps the body
 * to a 1/64 grid. The coroutine stops early on a hard collision, an unwalkable step or a state
 * change, and a unit that is still Moving when it ends falls back to Deciding. Update adds up
 * collision-free time and restores the full mask one second after a collision. It also runs the
 * teleport check when its countdown expires. Once the base has moved far enough, Update
 * republishes the unit in the spatial grid and registers any close neighbour with
 * CollisionManager. The state setters (Wait, Idle, Decide, Panic, Process) also set how long to
 * wait before the next teleport check.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using AI.Move;
using Entities.Attributes;
using Maps;
using Pathfinding;
using Pathfinding.Agents;
using Placeables;
using Utils;
using Collision = Pathfinding.Collision;

namespace Entities.Components {
    /// <summary>
    /// Expects Collider2D, Animated, Placeable, Base and RouteAgent on the same object; Awake adds
    /// a Rigidbody2D and a Seeker when they are absent.
    /// </summary>
    public class Movable : EntityComponent {
   
        /// <summary>
        /// Base position at the last spatial update. Update skips grid work until the base has
        /// moved at least 0.1 units from it, because a squared distance under 0.01 means a distance
        /// under 0.1.
        /// </summary>
        private Vector2 _lastPosition;
        [SerializeField]
        private Speed _speed;
        [SerializeField]
        private Base _base;
        [SerializeField]
        public Vector2 Direction;
        [FormerlySerializedAs("State")]
        [SerializeField]
        protected MovableState _state;
        public bool Flies;
        public Vector2 NextPosition;
        private Rigidbody2D _rb;
        public MovableTraversalProvider TraversalProvider;
        public MovementAgent MovementAgent;
        /// <summary>
        /// Seconds since SetDiscreteMask ran; once this passes 1 second, Update calls
        /// ResetDiscreteMask.
        /// </summary>
        private float _time;
        /// <summary>
        /// Seconds that Update has added up while no collision was recorded; AddCollision sets it
        /// back to zero.
        /// </summary>
        private float _collisionFree;
        /// <summary>
        /// The value _collisionFree held just before the latest AddCollision, which is what
        /// HasCollisionHard tests.
        /// </summary>
        private float _collisionFreeBefore;
        [HideInInspector]
        public bool IncludeCollision;
        public bool ForceCollisionCheck = false;
        /// <summary>
        /// Unsnapped position that movement works on. The body is moved to a pixel-snapped copy, so
        /// the transform can sit up to 1/64 ahead on each axis.
        /// </summary>
        public Vector2 ProjectedPosition;
        private SpatialGrid _spatialGrid;
        [SerializeField]
        private bool _projectOnSpatial;
        public RouteAgent _routeAgent;
        public bool Moving;
        public float SpeedToAnimationRatio = 3;
        /// <summary>
        /// Seconds until Update next calls CheckTeleport; after that the countdown restarts at 5.
        /// </summary>
        [FormerlySerializedAs("_checkTime")]
        public float checkTime = 3f;
        protected List<Collision> Collisions = new List<Collision>();
        private string _animationName = "Move";
        private string _defaultAnimationName = "Move";

        public MovableState State {
            get { return _state; }
        }
        
        /// <summary>
        /// Looked up on first use and cached afterwards.
        /// </summary>
        public Rigidbody2D Rb {
            get {
                if (_rb == null) {
                    _rb = GetComponent<Rigidbody2D>();
                }
                return _rb;
            }
        }

        /// <summary>
        /// The setter also resets ProjectedPosition, so the next movement step starts from the new
        /// place instead of pulling the unit back.
        /// </summary>
        public Vector2 Position {
            get { return transform.position; }
            set {
                Vector3 vector = value;
                transform.position = vector;
                ProjectedPosition = vector;
            }
        }

        public Speed SpeedAttribute {
            get { return _speed; }
        }

        public FormationType FormationType {
            get { return GetEntity().FormationType; }
        }

        public RouteAgent Agent {
            get {
                if (_routeAgent != null) {
                    return _routeAgent;
                }
                _routeAgent = GetComponent<RouteAgent>();
                return _routeAgent;
            }
        }

        /// <summary>
        /// Builds a fresh Speed from the one passed in instead of storing that instance, and takes
        /// Base from the entity.
        /// </summary>
        public static Movable AddTo(Entity entity, Speed speed) {
            Movable movable = entity.gameObject.AddComponent<Movable>();
            movable._speed = new Speed(speed);
            movable._base = entity.GetComponent<Base>();
            return movable;
        }

        /// <summary>
        /// A kinematic body moves only through MovePosition, not through physics forces. The Seeker
        /// snaps both path ends to graph nodes.
        /// </summary>
        public void Awake() {
            if (GetComponent<Rigidbody2D>() == null) {
                gameObject.AddComponent<Rigidbody2D>();
            }

            GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            GetComponent<Rigidbody2D>().collisionDetectionMode = CollisionDetectionMode2D.Discrete;

            if (GetComponent<Seeker>() == null) {
                gameObject.AddComponent<Seeker>();
            }

            GetComponent<Seeker>().startEndModifier.exactEndPoint = StartEndModifier.Exactness.SnapToNode;
            GetComponent<Seeker>().startEndModifier.exactStartPoint = StartEndModifier.Exactness.SnapToNode;

            TraversalProvider = new MovableTraversalProvider(this);
            MovementAgent = GetComponent<MovementAgent>();
        }

        /// <summary>
        /// A trigger collider takes part in no physical contacts. The unit is projected into the
        /// spatial grid unless its base ignores collisions, and ProjectedPosition starts at the
        /// real position.
        /// </summary>
        public void Start() {
            SetAnimationName(_defaultAnimationName);
            {
                Collider2D collider = GetComponent<Collider2D>();
                collider.isTrigger = true;
            }
            _spatialGrid = Map.Default.GetComponent<SpatialGrid>();
            _projectOnSpatial = !_base.IsIgnoringCollisions();
            ProjectedPosition = Position;
        }

        public bool HasCollision() {
            return (Collisions.Count > 0);
        }

        public bool HasCollisionHard() {
            // A collision counts as hard only once the unit had been collision-free for more than
            // 1.5 seconds before it; AddCollision keeps that time in _collisionFreeBefore.
            return (Collisions.Count > 0) && _collisionFreeBefore > 1.5f;
        }

        public int CountCollisions() {
            return Collisions.Count;
        }

        public bool IsMoving() {
            return _state != MovableState.Idle;
        }

        /// <summary>
        /// Keeps the collision-free time reached before this collision, then restricts the base to
        /// ground layers for about a second.
        /// </summary>
        public void AddCollision(Collision collision) {
            _collisionFreeBefore = _collisionFree;
            _collisionFree = 0;
            Collisions.Add(collision);
            SetDiscreteMask();
        }

        /// <summary>
        /// Starts the one-second window that Update counts down before ResetDiscreteMask.
        /// </summary>
        public void SetDiscreteMask() {
            _time = 0.0f;
            IncludeCollision = true;
            GetComponent<Base>().Mask = Utils.MaskExtensions.GetMask(Mask.GroundAny);
        }

        public void ResetDiscreteMask() {
            _time = 0.0f;
            IncludeCollision = false;
            // -1 sets every bit, so the mask covers all layers again.
            GetComponent<Base>().Mask = -1;
        }

        public void RemoveCollision(Collision collision) {
            Collisions.Remove(collision);
        }

        private void SetAnimationName(string animationName) {
            _animationName = animationName;
        }

        private string GetAnimationName() {
            return _animationName;
        }

        /// <summary>
        /// Also recentres the collider offset and resets the animation clip.
        /// </summary>
        public void Stop() {
            Idle();
            GetComponent<Collider2D>().offset = Vector2.zero;
            GetComponent<Animated>().ResetClip();
        }

        public void OnDrawGizmos() {
        }

        /// <summary>
        /// Plays the move clip at modified speed divided by SpeedToAnimationRatio; for example,
        /// speed 1.5 with ratio 3 plays at 0.5. The coroutine reads the NextPosition field, not its
        /// argument.
        /// </summary>
        public void Move(Vector2 nextPosition) {
            NextPosition = nextPosition;
            _state = MovableState.Moving;
            checkTime = 15;
            Direction = (nextPosition - Position).normalized;
            GetComponent<Animated>().SetDirectionFromVector(Direction);
            GetComponent<Animated>().SetClip(GetAnimationName(), true, null, SpeedAttribute.GetModifiedValue() / SpeedToAnimationRatio);
            StartCoroutine(PerformMovement(nextPosition));
        }

        /// <summary>
        /// Takes a single step without a coroutine, so the caller must call it each fixed frame.
        /// The step length is speed times fixedDeltaTime; for example, speed 2 with a 0.02 s step
        /// moves 0.04 units.
        /// </summary>
        public void MoveOnFrame(Vector2 nextPosition) {
            NextPosition = nextPosition;
            _state = MovableState.Moving;
            checkTime = 15;
            Direction = (nextPosition - Position).normalized;
            GetComponent<Animated>().SetDirectionFromVector(Direction);
            GetComponent<Animated>().SetClip(GetAnimationName(), true, null, SpeedAttribute.GetModifiedValue() / SpeedToAnimationRatio);

            ProjectedPosition = Vector2.MoveTowards(ProjectedPosition, NextPosition, this._speed.GetModifiedValue() * Time.fixedDeltaTime);
            Rb.MovePosition(SnapToPixel(ProjectedPosition));
            
            GetComponent<Placeable>().UpdateSortingOrder();
        }

        /// <summary>
        /// Move, Wait, Panic and Process wait 15 seconds before the next teleport check; Idle and
        /// Decide wait 3.
        /// </summary>
        public void Wait() {
            checkTime = 15;
            GetComponent<Animated>().ResetClip();
            _state = MovableState.Waiting;
        }

        public void Idle() {
            checkTime = 3;
            _state = MovableState.Idle;
        }

        /// <summary>
        /// Returning early here keeps repeated calls from restarting the teleport countdown.
        /// </summary>
        public void Decide() {
            if (_state == MovableState.Deciding) {
                return;
            }

            checkTime = 3;
            _state = MovableState.Deciding;
        }
        
        public void Panic() {
            checkTime = 15;
            _state = MovableState.Panicked;
        }

        public void Process() {
            checkTime = 15;
            _state = MovableState.Processing;
        }

        public void Resume() {
            Decide();
        }

        /// <summary>
        /// Runs until the remaining distance falls under sqrt(0.001), about 0.032 units. Each pass
        /// first checks for a hard collision, then checks walkability, and only then moves. The
        /// loop yields WaitForFixedUpdate so that each step matches fixedDeltaTime.
        /// </summary>
        protected IEnumerator PerformMovement(Vector2 nextPosition) {
            Moving = true;
            float sqrRemainingDistance = (ProjectedPosition - NextPosition).sqrMagnitude;
            
            bool collided = false;
            while (sqrRemainingDistance > 0.001f) {
                if (_state != MovableState.Moving) {
                   break;
                }
                GetComponent<Placeable>().UpdateSortingOrder();

                Vector2 toPosition = Vector2.MoveTowards(this.ProjectedPosition, this.NextPosition,
                    this._speed.GetModifiedValue() * Time.fixedDeltaTime);
                // When this unit is the obstacle in a hard collision at the next step, the agent
                // pauses for half a second and the loop ends without moving.
                foreach (Collision collision in Collisions) {
                    if (collision.Obstacle == this && collision.IsHardCollision(toPosition) && Agent != null) {
                        collided = true;
                        Agent.WaitForTime(.5f);
                        break;
                    }
                }

                if (collided) {
                    break;
                }
                // An unwalkable next step asks the route agent for a new path and ends the loop.
                if (!Agent.CheckWalkability(toPosition)) {
                    Agent.Repath();
                    break;
                }
                this.ProjectedPosition = toPosition;
                Rb.MovePosition(SnapToPixel(ProjectedPosition));
                
                sqrRemainingDistance = (this.ProjectedPosition - this.NextPosition).sqrMagnitude;
                yield return new WaitForFixedUpdate();
            }

            // Only a unit that is still Moving goes to Deciding; a state set from elsewhere during
            // the walk is kept.
            if (_state == MovableState.Moving) {
                Decide();
            }
            Moving = false;
        }

        /// <summary>
        /// Shifts the unit by a tenth of direction, and only while it is Moving. Returns whether
        /// the shift was made.
        /// </summary>
        public bool Nudge(Movable movable, Vector2 direction) {
            if (_state == MovableState.Moving) {
                this.ProjectedPosition += direction * .1f;
                Rb.MovePosition(SnapToPixel(ProjectedPosition));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rounds each axis up to a multiple of 1/64 and drops z; for example, x = 1.01 gives
        /// 64.64, which rounds up to 65, giving 1.015625.
        /// </summary>
        private Vector3 SnapToPixel(Vector3 position) {
            var x = Mathf.Ceil(64 * position.x);
            var y = Mathf.Ceil(64 * position.y);
            return new Vector3(x / 64, y / 64, 0);
        }

        /// <summary>
        /// Asks the grid for an entity, other than the one with this EntityId, within the base's
        /// soft collision distance of the projected position. The pair is handed to
        /// CollisionManager, and the other entity is expected to have a Movable.
        /// </summary>
        public void CheckCollision() {
            if (Flies) {
                return;
            }
            
            if (State != MovableState.Moving) {
                return;
            }
            
            GridEntity friend = _spatialGrid.EMS.Fit(EntityId, ProjectedPosition, _base.CollisionSoftDistance());
            if (friend == null) {
                return;
            }

            CollisionManager.Default.AddCollision(this, (friend.Entity.GetComponent<Movable>()));
        }

        /// <summary>
        /// Flying units skip all collision, teleport and spatial work.
        /// </summary>
        void Update() {
            if (Flies) {
                return;
            }
            if (CountCollisions() == 0) {
                _collisionFree += Time.deltaTime;
            }
            
            if (IncludeCollision) {
                this._time += Time.deltaTime;
                if (_time > 1) {
                    ResetDiscreteMask();
                }
            }
            
            // CheckTeleport itself acts only while the unit is Idle, so this is a periodic
            // recovery for stuck idle units.
            checkTime -= Time.deltaTime;
            if (checkTime < 0) {
                CheckTeleport();
                checkTime = 5;
            }
            
            if ((_base.ProjectedPosition - _lastPosition).sqrMagnitude < 0.01f) {
                return;
            }
            _lastPosition = _base.ProjectedPosition;
            
            if (!_projectOnSpatial) {
                return;
            }
            
            UpdateSpatial();
            CheckCollision();
        }

        /// <summary>
        /// Idle units never resolve collisions; every other state delegates to MovementAgent.
        /// </summary>
        public bool ResolveCollisionSoft(Movable obstacle) {
            if (_state == MovableState.Idle) {
                return false;
            }
            return MovementAgent.ResolveCollisionSoft(obstacle);
        }

        public bool ResolveCollisionHard(Movable obstacle) {
            if (_state == MovableState.Idle) {
                return false;
            }
            return MovementAgent.ResolveCollisionHard(obstacle);
        }

        public bool ResolveCollisions() {
            if (_state == MovableState.Idle) {
                return false;
            }
            return MovementAgent.ResolveCollisions();
        }

        /// <summary>
        /// If the current spot fails _checkWalkableNode, tries up to 10 hug positions with
        /// arguments i/3, from 0 up to 3, and takes the first one that is not the zero vector.
        /// </summary>
        public void CheckTeleport(bool force = false) {
            if (!force) {
                if (_state != MovableState.Idle) {
                    return;
                }
            }

            // Looks up Base again here, under the same name as the field.
            Base _base = GetComponent<Base>();
            if (_base == null || !_base.IsColliderEnabled()) {
                return;
            }
            
            Entity entity = GetComponent<Entity>();
            if (entity != null) {
                if (!entity.Active || !entity.IsAlive) {
                    return;
                }
            }

            if (!_checkWalkableNode(Position)) {
                ObjectHugEvaluator evaluator = new ObjectHugEvaluator(GetComponent<Base>());
                for (int i = 0; i < 10; i++) {
                    Vector2 hugPosition = GetComponent<Base>().FindHugPosition(GetComponent<Base>(), i / 3f, false, evaluator);
                    if (hugPosition != Vector2.zero) {
                        Position = hugPosition;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike CheckTeleport, this uses the route agent's walkability test and accepts only a
        /// hug position that passes that same test.
        /// </summary>
        public void CheckStartingPosition(bool force = false) {
            Base _base = GetComponent<Base>();
            if (_base == null || !_base.IsColliderEnabled()) {
                return;
            }
            
            Entity entity = GetComponent<Entity>();
            if (entity != null) {
                if (!entity.Active || !entity.IsAlive) {
                    return;
                }
            }
            
            RouteAgent routeAgent = GetComponent<RouteAgent>();

            if (!routeAgent.CheckWalkability(Position)) {
                ObjectHugEvaluator evaluator = new ObjectHugEvaluator(GetComponent<Base>());
                for (int i = 0; i < 10; i++) {
                    Vector2 hugPosition = GetComponent<Base>().FindHugPosition(GetComponent<Base>(), i / 3f, false, evaluator);
                    if (routeAgent.CheckWalkability(hugPosition)) {
                        this.Position = hugPosition;
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// The zero vector and points outside the map bounds count as unwalkable. Otherwise the
        /// nearest node of the first graph must be walkable and the base must fit there.
        /// </summary>
        private bool _checkWalkableNode(Vector2 position) {
            if (position.sqrMagnitude > 0 && Map.Default.Bounds.Contains(position)) {
                NavGraph navGraph = AstarPath.active.data.graphs[0];
                GraphNode node = (GraphNode) navGraph.GetNearest(position).node;
                return node.Walkable && GetComponent<Placeables.Base>().FitsOnPositionHard(position);
            }
            return false;
        }

        /// <summary>
        /// Turns projection back on and publishes the unit's current entry to the grid.
        /// </summary>
        [UsedImplicitly]
        public void ColliderEnabled() {
            _projectOnSpatial = true;
            UpdateSpatial();
        }

        /// <summary>
        /// Writes the entry under EntityId, using the base's projected position and hard collision
        /// distance. It does nothing before Start has found the grid.
        /// </summary>
        public void UpdateSpatial() {
            if (_spatialGrid == null) {
                return;
            }

            _spatialGrid.EMS.Set(EntityId, new GridEntity() {
                Position = _base.ProjectedPosition,
                Radius = _base.CollisionHardDistance(),
                Entity = GetEntity(),
                Layer = gameObject.layer
            });
        }

        /// <summary>
        /// Stops projection and removes the grid entry, so neighbours no longer collide with this
        /// unit.
        /// </summary>
        [UsedImplicitly]
        public void ColliderDisabled() {
            _projectOnSpatial = false;
            if (_spatialGrid == null) {
                return;
            }
            _spatialGrid.EMS.Remove(EntityId);
        }

        [UsedImplicitly]
        public void OnDie() {
            _projectOnSpatial = false;
            if (_spatialGrid == null) {
                return;
            }
            _spatialGrid.EMS.Remove(EntityId);
        }

        public void OnDestroy() {
            if (_spatialGrid == null) {
                return;
            }
            _spatialGrid.EMS.Remove(EntityId);
        }

        /// <summary>
        /// Hands each recorded collision to the manager, then runs ProcessToRemove once after all
        /// of them.
        /// </summary>
        public void ResetCollisions() {
            foreach (Collision collision in Collisions) {
                CollisionManager.Default.RemoveCollision(collision);
            }
            
            CollisionManager.Default.ProcessToRemove();
        }
    }
}
