/*
 * Base MonoBehaviour that drives a bot's scheduled orders and its choice of attacks. Each
 * FixedUpdate advances InternalTime by the fixed step and sends the request of every pending entry
 * whose CanProcess accepts that time to the Bot. It then drops the entries that say they can be
 * removed. Entries whose request ends leave the processing list and, if not removable, return to
 * the pending list. On Start it pushes squad settings and allies to the bot's agents when an army
 * agent exists, then lets the subclass's Init fill the queue. It also chooses whom to attack,
 * where, and along which route placeholders.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Configs;
using Assemblies.Common.Enums;
using Entities.Buildings.Order;
using JetBrains.Annotations;
using Maps;
using Maps.Components;
using Pathfinding;
using Services;
using UnityEngine;
using UnityEngine.Serialization;

namespace AI.Bot.Tacticians
{
    [RequireComponent(typeof(Bot))]
    public abstract class Tactician : MonoBehaviour
    {
        /// <summary>
        /// Seconds of fixed time accumulated by FixedUpdate; every entry time is compared against
        /// it.
        /// </summary>
        public float InternalTime;
        public Bot Bot;
        public Player Player;

        /// <summary>
        /// New orders are inserted at the front; repeating orders stay where they are.
        /// </summary>
        public readonly List<BuildOrderItem> PendingOrders = new List<BuildOrderItem>();
        /// <summary>
        /// Entries whose request was sent and has not yet ended; they leave only through
        /// _orderEnded.
        /// </summary>
        protected readonly List<BuildOrderItem> ProcessingOrders = new List<BuildOrderItem>();
        /// <summary>
        /// Rebuilt each step from the removable entries just processed, then applied by
        /// _cleanBuildOrder.
        /// </summary>
        protected readonly List<BuildOrderItem> OrdersToRemove = new List<BuildOrderItem>();

        [SerializeField, Tooltip("List of players to attak in seqence. Players can be repeated")]
        private List<Player> _attackPlayersInSequence = new List<Player>();

        public List<Player> AttackPlayersInSequence
        {
            get { return _attackPlayersInSequence; }
        }

        [SerializeField, Tooltip("Loop thru the list above indefinetly?")]
        private bool _loopSequence;

        public bool LoopSequence
        {
            get { return _loopSequence; }
            set { _loopSequence = value; }
        }

        [SerializeField, Tooltip("Attack players based on probability (After done with sequence)")]
        [FormerlySerializedAs("_attackPlayerParameters")]
        private List<AttackPlayerParameters> _attackPlayersRandomly = new List<AttackPlayerParameters>();

        public List<AttackPlayerParameters> AttackPlayersRandomly
        {
            get { return _attackPlayersRandomly; }
        }

        public int NextAttackPlayerSequenceIndex { get; set; }

        public List<Player> DefendAllies = new List<Player>();

        public int SquadSize;

        [global::Utils.PropertyAttributes.SquadTemplate]
        public List<SquadTemplate> SquadTemplates = new List<SquadTemplate>();

        public void Start()
        {
            Bot = GetComponent<Bot>();
            Player = GetComponent<Player>();
            // BotInitialized is private and called only here, so if the army agent is missing at
            // Start the squad size, templates and allies are never pushed.
            if (Bot.GetArmyAgent() != null)
            {
                BotInitialized();
            }
            Init();
            // Reset after Init, so the first attack chosen later starts at the beginning of the
            // sequence.
            NextAttackPlayerSequenceIndex = 0;
        }

        private bool _initialized;

        private void BotInitialized()
        {
            if (_initialized)
                return;
            Bot = GetComponent<Bot>();
            Player = GetComponent<Player>();
            _initialized = true;
            Bot.GetArmyAgent().SquadSize = SquadSize;
            Bot.GetArmyAgent().SquadTemplates = SquadTemplates;
            Bot.GetBaseAgent().DefendAllies = DefendAllies;
        }

        protected abstract void Init();

        public void AddPendingOrder(BuildOrderItem buildOrderItem)
        {
            // Inserts at the front and shifts the entry by the current time: a one-shot entry with
            // time 10 added at time 30 becomes processable once time exceeds 40.
            PendingOrders.Insert(0, buildOrderItem);
            buildOrderItem.Init(InternalTime);
        }

        private void _processOrder(BuildOrderItem order)
        {
            // The request is sent every time an entry is processed, so a repeating entry sends a
            // new request on each firing.
            Bot.AddRequest(order.GetRequest());
            ProcessingOrders.Add(order);
            if (order.CanRemove(InternalTime))
                OrdersToRemove.Add(order);
            // Removing before adding keeps exactly one handler even when a repeating entry is
            // processed many times.
            order.OrderEnded -= _orderEnded;
            order.OrderEnded += _orderEnded;
        }

        /// <summary>
        /// An order that ended and cannot be removed stays in PendingOrders; it is added back only
        /// when it is not already there.
        /// </summary>
        private void _orderEnded(BuildOrderItem item, bool success)
        {
            ProcessingOrders.Remove(item);
            if (!item.CanRemove(InternalTime) && !PendingOrders.Contains(item)) PendingOrders.Add(item);
        }

        private void _processBuildOrders()
        {
            OrdersToRemove.Clear();
            // ToList evaluates CanProcess once per entry up front, which matters because a
            // repeating entry's CanProcess also reschedules it.
            foreach (var pendingItem in PendingOrders.Where(item => item.CanProcess(InternalTime)).ToList())
            {
                _processOrder(pendingItem);
            }
        }

        private void _cleanBuildOrder()
        {
            // Runs after processing, so a removable entry has its request sent once before it
            // leaves the queue.
            foreach (var item in OrdersToRemove)
            {
                PendingOrders.Remove(item);
            }
        }

        private void _processUpKeep()
        {
           
        }

        protected Player ChoosePlayerToAttack()
        {
            // With sequence [A, B]: without looping it returns A, then B, then falls back to the
            // random choice; with looping it returns A, B, A, B and so on.
            if (NextAttackPlayerSequenceIndex >= _attackPlayersInSequence.Count && _loopSequence)
                NextAttackPlayerSequenceIndex = 0;

            if (NextAttackPlayerSequenceIndex < _attackPlayersInSequence.Count)
                return _attackPlayersInSequence[NextAttackPlayerSequenceIndex++];

            // Copies the configured list so that the default enemies added below do not change the
            // serialized list.
            List<AttackPlayerParameters> playerParameters = new List<AttackPlayerParameters>(_attackPlayersRandomly);
            if (playerParameters.Count == 0)
            {
                var enemies =
                    PlayerManager.Default.GetPlayersRelations(GetComponent<Player>(), Relation.Enemy).Select(relation => relation.PlayerB).ToList();
                foreach (var playerB in enemies)
                {
                    // With no configured weights, every enemy gets an equal share, for example 0.5
                    // each for two enemies.
                    playerParameters.Add(new AttackPlayerParameters(playerB, 1f / enemies.Count));
                }
            }

            // Only players who still own buildings remain; with none left, no player is returned.
            playerParameters =
                playerParameters.Where(enemyParameters => enemyParameters.Player.GetLoyals<Entities.Buildings.Building>().Any()).ToList();

            if (playerParameters.Count == 0)
                return null;

            if (playerParameters.Count == 1)
                return playerParameters.First().Player;

            // Weighted pick: with weights 0.2 and 0.8, a draw of 0.5 passes the first cumulative
            // total of 0.2 and stops at 1.0, choosing the second player.
            float maxValue = Random.Range(0, playerParameters.Sum(x => x.Probability));

            float current = 0;
            foreach (var playerPairValue in playerParameters)
            {
                current += playerPairValue.Probability;
                if (maxValue < current)
                    return playerPairValue.Player;
            }

            // Reached when the draw equals the full sum, since Random.Range with floats can return
            // its maximum; the heaviest weight then wins.
            return playerParameters.OrderByDescending(x => x.Probability).First().Player;
        }

        public virtual Vector2 GetAttackTarget(Player player)
        {
            // Zero is returned when there is no player or the player has no buildings.
            if (player == null)
                return Vector2.zero;

            if (!player.GetBuildings().Any())
                return Vector2.zero;

            List<MainBuilding> mainBuildings = player.GetLoyals<MainBuilding>().ToList();
            if (mainBuildings.Any())
            {
                // Prefers a randomly chosen main building and falls back to any building;
                // Random.Range with ints excludes its maximum, so the index stays in range.
                return mainBuildings.ElementAt(Random.Range(0, mainBuildings.Count)).transform.position;
            }

            var buildings = player.GetBuildings();

            return buildings.ElementAt(Random.Range(0, buildings.Count())).transform.position;
        }

        public virtual WaypointGuide GetWaypointGuide(Vector2 destination, Vector2 start, Layer layer = Layer.Ground)
        {
            // Trips shorter than 20 units get no guide.
            if ((destination-start).magnitude < 20)
                return null;

            IEnumerable<RouteUpKeepItem> routePlaceholders = GetComponent<Bot>().Placeholders.RoutePlaceholders;

            List<RouteUpKeepItem> validRoutes = new List<RouteUpKeepItem>();

            foreach (var placeholder in routePlaceholders)
            {
                // A route qualifies when any of its waypoints lies within 30 units of the
                // destination.
                if (placeholder.Waypoints.Any(placeholder1 => (placeholder1.Position - destination).magnitude < 30))
                {
                    validRoutes.Add(placeholder);
                }
            }

            // Air units keep only air routes when some routes are not air; if no route is air, the
            // list empties and no guide is returned. Ground units take any route.
            if (layer == Layer.Air && 
                validRoutes.Count(item => item.Layer == layer) < validRoutes.Count)
            {
                validRoutes.RemoveAll(item => item.Layer != layer);
            }

            if (validRoutes.Count == 0)
                return null;

            // One qualifying route is picked uniformly at random, and its waypoint positions form
            // the guide.
            var waypoints = validRoutes[Random.Range(0, validRoutes.Count)].Waypoints.Select(placeholder => placeholder.Position).ToList();

            return new WaypointGuide
            (
                waypoints,
                start,
                destination
            );
        }

        public virtual void FixedUpdate()
        {
            // Processing runs before cleaning, so each removable entry is sent exactly once in the
            // step it becomes due.
            InternalTime += Time.fixedDeltaTime;
            _processBuildOrders();
            _cleanBuildOrder();
            _processUpKeep();
        }
    }

    /// <summary>
    /// Weights are relative and need not sum to one, because ChoosePlayerToAttack draws against
    /// their total.
    /// </summary>
    [System.Serializable]
    public class AttackPlayerParameters
    {
        [SerializeField, UsedImplicitly]
        private Player _player;

        [SerializeField, UsedImplicitly]
        private float _probability;

        public AttackPlayerParameters(Player player, float probability)
        {
            _player = player;
            _probability = probability;
        }

        public Player Player
        {
            get { return _player; }
        }

        public float Probability
        {
            get { return _probability; }
        }
    }
}
