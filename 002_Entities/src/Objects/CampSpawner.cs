/*
 * Spawns a group of units from the flow data around this object, arranged in a formation turned
 * toward a direction and pushed outward by a distance, and drops loot once none of them is alive.
 * Start spawns at once when no timer is set or the timer is already triggered; SetTimeEvent wires
 * a timer whose trigger calls SpawnNewCamp after the respawn interval. Update checks twice a
 * second, and when no spawned unit is alive it drops items and then resets the timer so the
 * respawn waits. EnumerateSpawns and OnDrawGizmos repeat the same placement math on prefabs
 * without creating any units.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Abilities.Response;
using Assemblies.Common;
using Assemblies.Common.Enums;
using AI;
using EventManagement.Data;
using EventManagement.Events;
using Inventory.Configs;
using Entities.Buildings.Order;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using Maps;
using Placeables;
using Placeables.Components;
using Configuration.Product;
using Pathfinding.Formation;
using Services;
using Utils;

namespace Objects
{
    public class CampSpawner : MonoBehaviour
    {
        /// <summary>
        /// Number of extra items picked from _dropListRandom on each drop, exposed as
        /// RandomDropCount.
        /// </summary>
        [SerializeField]
        private int _randomDropItems;

        [SerializeField]
        private List<UnitFlowData> _spawns = new List<UnitFlowData>();
        public List<UnitFlowData> Spawns { get { return _spawns; } }

        [SerializeField]
        private CampSpawnerFormation _formation = CampSpawnerFormation.Square;
        public CampSpawnerFormation Formation { get { return _formation; } }

        [SerializeField]
        private List<ItemConfig> _dropList = new List<ItemConfig>();
        public List<ItemConfig> DropList { get { return _dropList; } }

        [SerializeField]
        private List<ItemConfig> _dropListRandom = new List<ItemConfig>();
        public List<ItemConfig> DropListRandom { get { return _dropListRandom; } }

        public int RandomDropCount { get { return _randomDropItems; } }

        [SerializeField]
        private Direction _direction = Direction.Down;
        public Direction Direction { get { return _direction; } }

        [SerializeField]
        private float _distance = 0.5f;
        public float Distance { get { return _distance; } }

        /// <summary>
        /// Respawn interval, copied into the timer's TriggerTime both in SetTimeEvent and after
        /// every drop.
        /// </summary>
        [SerializeField]
        private int _spawnPause = 300;
        public int RespawnInterval { get { return _spawnPause; } }

        [SerializeField]
        private TimerEvent _timerEvent;

        [SerializeField]
        private UnityEvent _onSpawnEvent;

        /// <summary>
        /// Countdown that limits Update's checks to roughly one every half second instead of every
        /// frame.
        /// </summary>
        private float _pauseTime = 0.5f;

        /// <summary>
        /// Set after a drop and cleared by each spawn; Update only reads it when no timer is
        /// assigned, so a camp without a timer drops loot once per group.
        /// </summary>
        private bool _lootDropped;

        private void Start()
        {
            // With a timer that has not triggered, nothing spawns here and spawning is left to the
            // timer's Trigger event.
            if (_timerEvent == null || _timerEvent.Triggered)
                SpawnNewCamp();
        }

        public void SpawnNewCamp()
        {
            // Returns while any previously spawned unit is still alive, so a respawn never adds a
            // second group on top of a living one.
            if (_spawns.Count == 0 || _spawns.Any(ufd => ufd != null && ufd.GetUnitOrNull() != null && ufd.GetUnitOrNull().IsAlive)) { return; }
			
            List<Unit> units = new List<Unit>();
            foreach (UnitFlowData ufd in _spawns)
            {
                // A fresh unit is created for each entry's player and stored back on the entry,
                // which is what the alive checks read later.
                Unit unit = ufd.UnitProduct.Create(ufd.Player);
                ufd.SetUnit(unit);
                units.Add(unit);
            }

            // If the formation yields fewer placements than units, the extra units are placed at
            // the spawner's own position.
            List<FormationPosition> pos = _formation.GetFormation().DefinePlacements(units.Select(u => u.GetComponent<Movable>()).ToList());
            for (int i = 0; i < units.Count; i++)
            {
                FormationPosition position = i < pos.Count ? pos[i] : null;
                if (position != null)
                {
                    position.UpdatePosition(transform.position, DirectionsVectors.Instance.GetVectorFromDirection(_direction));
                    // A negative delta makes MoveTowards move away from the spawner: a slot 1 unit
                    // from the center with _distance 0.5 ends up 1.5 units away along the same
                    // line.
                    position.Position = Vector2.MoveTowards(position.Position, transform.position, -_distance);
                }
				Map.Default.Place(units[i], position != null ? position.Position : (Vector2)transform.position);
                // Each unit turns to face the spawner's center.
                Animated animated = units[i].GetComponent<Animated>();
                if (animated != null)
                    animated.SetDirectionTowards(transform.position);
            }

            // Re-arms the loot drop for the new group.
            _lootDropped = false;
            _onSpawnEvent?.Invoke();
        }

        public void SetRandomDropCount(int newCount)
        {
            _randomDropItems = newCount;
        }

        public void SetRespawnInterval(int newSeconds)
        {
            _spawnPause = newSeconds;
        }

        public void SetDirection(Direction newDirection)
        {
            _direction = newDirection;
        }

        public void SetFormation(CampSpawnerFormation newFormation)
        {
            _formation = newFormation;
        }

        public void SetDistance(float newDistance)
        {
            _distance = newDistance;
        }

        /// <summary>
        /// Replaces the timer's trigger with a new UnityEvent whose only listener is SpawnNewCamp,
        /// dropping any earlier listeners. Triggered starts as true so the first clearing passes
        /// Update's timer check and drops loot.
        /// </summary>
        public void SetTimeEvent(TimerEvent newTimeEvent)
        {
            _timerEvent = newTimeEvent;
            _timerEvent.Trigger = new UnityEvent();
            _timerEvent.Trigger.AddListener(SpawnNewCamp);
            _timerEvent.ElapsedTime = 0;
            _timerEvent.TriggerTime = _spawnPause;
            _timerEvent.Triggered = true;
        }

        /// <summary>
        /// Reports where each entry would stand and which way it would face, using the prefabs'
        /// Movable components, and creates no units. Unlike SpawnNewCamp, entries without a
        /// placement are skipped here rather than put at the center.
        /// </summary>
        public void EnumerateSpawns(System.Action<UnitFlowData, Vector2, Direction> action)
        {
            List<FormationPosition> pos = _formation.GetFormation().DefinePlacements(_spawns.Select(u => u.UnitProduct.Prefab.GetComponent<Movable>()).ToList());
            for (int i = 0; i < _spawns.Count; i++)
            {
                FormationPosition position = i < pos.Count ? pos[i] : null;
                if (position != null)
                {
                    position.UpdatePosition(transform.position, DirectionsVectors.Instance.GetVectorFromDirection(_direction));
                    position.Position = Vector2.MoveTowards(position.Position, transform.position, -_distance);
                    // The facing comes from the vector running from the slot to the center, so
                    // every preview unit looks inward.
                    Direction direction = DirectionsVectors.Instance.GetDirectionFromVector((Vector2)transform.position - position.Position);
                    action(_spawns[i], position.Position, direction);
                }
            }
        }

        private void Update()
        {
            _pauseTime -= Time.deltaTime;
            if (_pauseTime > 0)
                return;
            _pauseTime = .5f;

            if (_spawns.Count == 0 || _spawns.Any(ufd => ufd != null && ufd.GetUnitOrNull() != null && ufd.GetUnitOrNull().IsAlive)) { return; }

            // With a timer, Triggered being false means this clearing's loot has already dropped
            // and the respawn is still pending.
            if (_timerEvent != null && !_timerEvent.Triggered)
                return;

            if (_timerEvent == null && _lootDropped)
                return;

            // Loot drops once per clearing: resetting Triggered to false below blocks the next
            // drop until the timer fires and respawns the group. Without a timer it drops once
            // until the group is spawned again.
            DropItems();
            _lootDropped = true;

            if (_timerEvent == null)
                return;
            // Restarts the countdown to _spawnPause, and Triggered false blocks any further drops
            // until the timer fires again.
            _timerEvent.ElapsedTime = 0;
            _timerEvent.TriggerTime = _spawnPause;
            _timerEvent.Triggered = false;
        }

        private void DropItems()
        {
            // Fixed drops are always included, and the random list adds _randomDropItems picks
            // with replacement. For example, 2 fixed items with a count of 3 give 5 items, and the
            // random picks can repeat.
            List<ItemConfig> placements = new List<ItemConfig>(_dropList);
            if (_dropListRandom.Count > 0)
                for (int j = 0; j < _randomDropItems; j++)
                    placements.Add(_dropListRandom[Random.Range(0, _dropListRandom.Count)]);

            // Each item takes the first candidate spot on the ring where it fits, and that spot is
            // removed so later items go elsewhere. When no spot fits, FirstOrDefault returns
            // Vector2.zero and the item is left off the map.
            List<Vector2> positions = GetPositionOnCircle(0.3f, transform.position, 0.5f, 0);
            foreach (ItemConfig config in placements)
            {
                Placeable placeable = Instantiate(config.ItemPrefab).GetComponent<Placeable>();
                placeable.name = config.ItemPrefab.name;
                Vector2 position = positions.FirstOrDefault(p => placeable.GetComponent<Base>().FitsOnPosition(p, Mask.Item.GetMask()));
                if (position != Vector2.zero)
                    Map.Default.Place(placeable, position);
                positions.RemoveAll(p => p == position);
            }
        }

        private void OnDrawGizmos()
        {
            if (_spawns.Any(s => s == null || s.UnitProduct == null) || _spawns.Count == 0) { return; }

            Gizmos.color = Color.yellow;

            List<FormationPosition> pos = _formation.GetFormation().DefinePlacements(_spawns.Select(u => u.UnitProduct.Prefab.GetComponent<Movable>()).ToList());
            foreach (FormationPosition position in pos)
            {
                position.UpdatePosition(transform.position, DirectionsVectors.Instance.GetVectorFromDirection(_direction));
                position.Position = Vector2.MoveTowards(position.Position, transform.position, -_distance);
                Gizmos.DrawSphere(position.Position, 0.3f);
            }
        }

        /// <summary>
        /// The radius is size plus at least 0.1, and the angle step is Rad2Deg·sin(size/radius).
        /// With size 0.3 and distance 0.5 the radius is 0.8 and the step is about 21°; the loop
        /// runs while the index is below 360/21 ≈ 17.1, which gives 18 spots. The spots alternate
        /// sides of fromAngle (−21°, +42°, −63°, …), and because x uses sin and y uses cos, angle 0
        /// points straight up.
        /// </summary>
        private static List<Vector2> GetPositionOnCircle(float size, Vector2 center, float distance, float fromAngle)
        {
            List<Vector2> positions = new List<Vector2>();
            int startingPosition = 0;
            int direction = 1;
            float radius = size + Mathf.Max(.1f, distance);
            float angle = Mathf.Rad2Deg * Mathf.Sin(size / radius);
            while (startingPosition < 360 / angle)
            {
                direction *= -1;

                startingPosition++;
                float angleInRadians = fromAngle + startingPosition * angle * direction;
                Vector2 position = new Vector2(center.x + radius * Mathf.Sin(angleInRadians * Mathf.Deg2Rad), center.y + radius * Mathf.Cos(angleInRadians * Mathf.Deg2Rad));

                positions.Add(position);
            }

            return positions;
        }
    }
}
