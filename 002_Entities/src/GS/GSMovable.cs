/*
 * Moves an entity along a hex path one node at a time. SetPath cancels any running movement,
 * resets the index and calls TraversePath. TraversePath turns the Animated component toward the
 * next node, starts the move clip and launches a PerformMovement coroutine. That coroutine steps
 * the transform toward the node on each physics step, records the arrival in the hex map and calls
 * TraversePath again. The chain continues until the index reaches the path's point count. The
 * Rigidbody2D set up in Awake is kinematic, so this component moves the position itself rather
 * than physics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Animations;
using Entities.Components;
using JetBrains.Annotations;
using Maps.GS;
using Pathfinding.Hex;
using UnityEngine;
using Time = UnityEngine.Time;

namespace GS
{
    public class GSMovable : MonoBehaviour
    {
        [SerializeField] public float Speed;
        [SerializeField] public Vector2 Direction;

        public Vector2 Position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public bool Flies;
        public HexPath Path;
        public int PathIndex;

        /// <summary>
        /// Clip playback speed is Speed divided by this value, so a Speed of 6 plays the move clip
        /// at 2x.
        /// </summary>
        public float SpeedToAnimationRatio = 3f;
        /// <summary>
        /// Number of hex steps passed to the reachability search in GetReachable.
        /// </summary>
        public int Distance = 3;

        private string _animationName = "Move";
        private string _defaultAnimationName = "Move";

        public static GSMovable AddTo(GSEntity entity, float speed)
        {
            var component = entity.gameObject.AddComponent<GSMovable>();
            component.Speed  = speed;

            return component;
        }

        public void Awake()
        {
            if (GetComponent<Rigidbody2D>() == null)
            {
                gameObject.AddComponent<Rigidbody2D>();
            }

            GetComponent<Rigidbody2D>().bodyType                    = RigidbodyType2D.Kinematic;
            GetComponent<Rigidbody2D>().collisionDetectionMode      = CollisionDetectionMode2D.Discrete;
          
        }

        public void Start()
        {
            SetAnimationName(_defaultAnimationName);
        }

        private void SetAnimationName(string animationName)
        {
            _animationName = animationName;
        }
        
        private string GetAnimationName()
        {
            return _animationName;
        }

        public void SetPath(HexPath hexPath)
        {
            // Cancels the previous coroutine chain before the index resets. Otherwise the old
            // chain would keep stepping the transform and advancing PathIndex alongside the new
            // one.
            StopAllCoroutines();
            Path      = hexPath;
            PathIndex = 0;

            TraversePath();
        }

        public List<GSMap.Hex> GetReachable()
        {
            return HexMap.Default.NodesToHexes(HexGraph.Default.GetReachable(GetComponent<GSPlaceable>().Node, Distance));
        }

        public void TraversePath()
        {
            // Ends the chain that PerformMovement continues by calling back into this method.
            if (PathIndex >= Path.Points.Count)
            {
                return;
            }

            var point = Path.nodes[PathIndex];
          
            // Unit vector from the current position to the target node, used only to face the
            // sprite.
            Direction = ((Vector2) point.Position - Position).normalized;
          
            GetComponent<Animated>().SetDirectionFromVector(Direction);
            GetComponent<Animated>().SetClip(GetAnimationName(), true, null, Speed / SpeedToAnimationRatio);
            StartCoroutine(PerformMovement(point));
            // The index advances as soon as the coroutine starts, so during a move PathIndex
            // already points past the node being approached.
            PathIndex++;
        }

        protected IEnumerator PerformMovement(GSMap.HexNode nextNode)
        {
            Vector2 nextPosition           = nextNode.Position;
            var     sqrRemainingDistance   = (Position - nextPosition).sqrMagnitude;

            // A squared threshold of 0.001 means within about 0.03 units. Each pass moves at most
            // Speed * fixedDeltaTime; for example, Speed 2 with a 0.02 step moves 0.04 units per
            // pass. MoveTowards never overshoots the target.
            while (sqrRemainingDistance > 0.001f)
            {
                Position               = Vector2.MoveTowards(Position, nextPosition, Speed * Time.fixedDeltaTime);
                sqrRemainingDistance   = (Position - nextPosition).sqrMagnitude;
                yield return new WaitForFixedUpdate();
            }

            // Map occupancy changes only after arrival, so during the move the placeable still
            // counts as standing on its previous node.
            HexMap.Default.Move(GetComponent<GSPlaceable>(), nextNode);
            TraversePath();
        }

        private Vector3 SnapToPixel(Vector3 position)
        {
            // Rounds each coordinate up to a 1/64 grid and drops z. For example, x = 0.51 gives
            // 32.64, rounds up to 33 and returns 0.515625.
            var x = Mathf.Ceil(64 * position.x);
            var y = Mathf.Ceil(64 * position.y);

            return new Vector3(x / 64f, y / 64f, 0);
        }
    }
}
