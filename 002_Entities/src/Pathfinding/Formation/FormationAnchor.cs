/*
 * A pooled scene object that leads a group of Movables toward a destination in formation. Callers
 * add Movables, then Init builds a Formation by type, asks it for slots, places the slots around
 * the group's centroid, and gives each Movable the nearest free slot of its type. Activate
 * registers a Movable's MovementAgent and sends it to its slot, measured from the anchor's
 * transform. Update hands the anchor back to FormationAnchorPool once it holds no Movables, agents
 * or Purpose entries, or after 40 seconds. On return it posts a notification with its Uid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using Pathfinding.Agents;
using Services;
using Services.Debug;
using UnityEngine;

namespace Pathfinding.Formation
{
    public class FormationAnchor : MonoBehaviour
    {
        /// <summary>
        /// Set by the pool when the anchor is handed out and cleared on return; Return does nothing
        /// while it is null, so it marks the anchor as in use.
        /// </summary>
        public string Uid { get; set; }
        
        public const string ReturnedNotification = "FormationAnchor.ReturnedNotification";
        
        private Formation _formation;
        private Vector2 _direction;
        /// <summary>
        /// Seconds since creation or the last Return, advanced by Update and reset by Return.
        /// </summary>
        public float _time = 0;
        public Vector2 Destination;

        /// <summary>
        /// Only counted by HasPurpose: any entry keeps the anchor from returning for lack of
        /// members.
        /// </summary>
        public List<Movable> Purpose = new List<Movable>();

        /// <summary>
        /// Slots built by Init and cleared by Return.
        /// </summary>
        private readonly List<FormationPosition> _positions = new List<FormationPosition>();
        
        public readonly List<Movable> Movables = new List<Movable>();
        public readonly List<MovementAgent> Agents = new List<MovementAgent>();

        public float Speed = 1;
        
        public Formation Formation { get { return _formation; } }
        public Vector2 Direction { get { return _direction; } }

        public Vector2 Centroid
        {
            get
            {
                Vector2 position = Vector2.zero;
                int count = 0;

                foreach (var movable in Movables)
                {
                    if (movable != null)
                    {
                        position += movable.Position;
                        count++;
                    }
                }

                // Averages the units that exist; an empty group yields the origin.
                return count > 0 ? position / count : Vector2.zero;
            }
        }

        public int ActiveAgents { get { return Agents.Count; } }
        public int ActiveMovables { get { return Movables.Count; } }

        /// <summary>
        /// Adds a kinematic Rigidbody2D and a Seeker with start and end points snapped to nodes
        /// when either is missing; SimpleSmoothModifier is added every time.
        /// </summary>
        public void Awake()
        {
            if (GetComponent<Rigidbody2D>() == null)
            {
                gameObject.AddComponent<Rigidbody2D>();
                
                GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                GetComponent<Rigidbody2D>().collisionDetectionMode = CollisionDetectionMode2D.Discrete;
            }
            
            if (GetComponent<Seeker>() == null)
            {
                gameObject.AddComponent<Seeker>();
                
                GetComponent<Seeker>().startEndModifier.exactEndPoint = StartEndModifier.Exactness.SnapToNode;
                GetComponent<Seeker>().startEndModifier.exactStartPoint = StartEndModifier.Exactness.SnapToNode;
            }
            
            gameObject.AddComponent<SimpleSmoothModifier>();
        }

        public void Start()
        {
            gameObject.AddComponent<FormationDebug>();
        }

        /// <summary>
        /// The direction defaults to pointing from the current centroid toward the destination, so
        /// Movables must be added before this call.
        /// </summary>
        public void Init<T>(Vector2 destination, bool preserve = false) where T : Formation, new()
        {
            var direction = destination - Centroid;
            Init<T>(destination, direction, preserve);
        }
        
        public void Init<T>(Vector2 destination, Vector2 direction, bool preserve = false) where T : Formation, new()
        {
            Init(typeof(T), destination, direction, preserve);
        }

        /// <summary>
        /// The formation type needs a public parameterless constructor. Slots are appended, so
        /// slots from an earlier Init stay until Return clears them. Slots are placed around the
        /// centroid before assignment, so the nearest-slot sort uses real unit positions. With
        /// preserve the anchor sits at the group's centroid; otherwise it sits at the destination.
        /// </summary>
        public void Init(Type formationType, Vector2 destination, Vector2 direction, bool preserve = false)
        {
            _formation = (Formation) Activator.CreateInstance(formationType);
            
            Destination = destination;
            
            _positions.AddRange(_formation.DefinePlacements(Movables));
            _direction = direction;
            
            UpdatePositions();

            _assignPlacements();
            
            transform.position = preserve ? Centroid : Destination;
        }

        /// <summary>
        /// Recomputes every slot around the current centroid. A zero direction normalises to zero,
        /// which collapses direction-based offsets onto the centre.
        /// </summary>
        public void UpdatePositions()
        {
            foreach (var position in _positions)
            {
                position.UpdatePosition(Centroid, _direction.normalized);
            }
        }
        
        /// <summary>
        /// Places each slot around Destination using the stored direction and snaps its Movable
        /// there. The parameter only turns the animation. Every slot needs an assigned Movable with
        /// an Animated component here.
        /// </summary>
        public void PlaceMovablesImmediatelly(Vector2 direction)
        {
            foreach (var position in _positions)
            {
                position.UpdatePosition(Destination, _direction.normalized);
                position.Movable.Position = position.Position;
                position.Movable.GetComponent<Animated>().SetDirectionFromVector(direction);
            }
        }

        /// <summary>
        /// The agent is listed once even if activated again, then activated and sent to its slot;
        /// the Movable must carry a MovementAgent.
        /// </summary>
        public MovementAgent Activate(Movable movable)
        {
            MovementAgent agent = movable.GetComponent<MovementAgent>();
            
            if (!Agents.Contains(agent))
            {
                Agents.Add(agent);
            }
            
            agent.Activate();
            _updatePosition(agent);
            
            return agent;
        }

        public void AddMovable(Movable movable)
        {
            Movables.Add(movable);
        }

        /// <summary>
        /// Assignment is greedy in Movables order. Each unit takes the unclaimed slot of its own
        /// FormationType with the smallest squared distance to it, so earlier units pick first. A
        /// unit with no free matching slot gets none.
        /// </summary>
        private void _assignPlacements()
        {
            foreach (var movable in Movables)
            {
                var apos = movable.Position;

                var candidates = _positions
                    .Where(position => position.Movable == null && position.SuitableFor == movable.FormationType)
                    .ToList();
                
                candidates.Sort((positionA, positionB) => 
                {
                    Vector2 a = apos - positionA.Position;
                    float l = a.sqrMagnitude;
                    
                    return l.CompareTo((apos - positionB.Position).sqrMagnitude);
                });
                
                var placement = candidates.FirstOrDefault();

                if (placement != null)
                {
                    placement.Movable = movable;
                }
            }
        }
        
        /// <summary>
        /// Finds the slot held by the agent's Movable, positions it around the anchor's transform
        /// rather than the centroid, and makes that the agent's destination. With no such slot, the
        /// destination is left unchanged.
        /// </summary>
        private void _updatePosition(MovementAgent agent)
        {
            foreach (var position in _positions)
            {
                if (position.Movable != agent.GetComponent<Movable>())
                {
                    continue;
                }
                
                position.UpdatePosition(transform.position, _direction.normalized);
                agent.Destination = position.Position;
                
                return;
            }
        }

        /// <summary>
        /// Removes the unit from both lists; any slot it held keeps its Movable reference.
        /// </summary>
        private void _removeAgent(MovementAgent agent)
        {
            Agents.Remove(agent);
            Movables.Remove(agent.Movable);
        }

        
        public void RemoveAgent(Movable movable)
        {
            _removeAgent(movable.GetComponent<MovementAgent>());
        }

        private bool HasPurpose()
        {
            return Movables.Count > 0 || Agents.Count > 0 || Purpose.Count > 0;
        }

        /// <summary>
        /// The 40-second limit counts from the last reset, whether or not the group is still
        /// moving.
        /// </summary>
        public void Update()
        {
            _time += Time.deltaTime;
            
            if (!HasPurpose() || _time > 40)
            {
                Return();
            }
        }

        /// <summary>
        /// The Uid guard keeps an anchor from being queued into the pool twice. The notification is
        /// posted before the state is cleared, with the Uid passed along so listeners can match it.
        /// </summary>
        public void Return()
        {
            if (Uid == null)
            {
                return;
            }
            
            NotificationCenter.Default.PostNotification(ReturnedNotification, this, Uid);
            
            _positions.Clear();
            Movables.Clear();
            Agents.Clear();
            
            _formation = null;
            _time = 0;
            
            Uid = null;
            
            FormationAnchorPool.Default.ReturnAnchor(this);
        }

        /// <summary>
        /// Draws a line from each Tank, Ranged or Fragile slot to its Movable, so each such slot
        /// needs an assigned Movable while drawing.
        /// </summary>
        public void OnDrawGizmos()
        {
            Gizmos.DrawWireSphere(transform.position, 0.5f);
            
            foreach (var position in _positions)
            {
                switch (position.SuitableFor)
                {
                    case FormationType.Tank:
                        Gizmos.DrawLine(position.Position, position.Movable.Position);
                        Gizmos.color = Color.red;
                        break;
                    
                    case FormationType.Ranged:
                        Gizmos.DrawLine(position.Position, position.Movable.Position);
                        Gizmos.color = Color.blue;
                        break;
                        
                    case FormationType.Fragile:
                        Gizmos.DrawLine(position.Position, position.Movable.Position);
                        Gizmos.color = Color.yellow;
                        break;
                }
    
                Gizmos.DrawWireSphere(position.Position, .2f);
            }
        }
    }
}
