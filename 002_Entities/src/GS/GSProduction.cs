using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GS.GSUnits;
using Maps.GS;
using Services;
using UnityEngine;

namespace GS
{
    /// <summary>
    /// A building that trains squads. It offers its Products; a squad build order advances one
    /// turn at the start of each of its owner's turns, and when done the squad appears on a free
    /// hex next to the building, holding one unit per product.
    /// </summary>
    public class GSProduction : MonoBehaviour
    {
        public const string SquadCreatedNotification = "GSProduction.SquadCreatedNotification";

        [SerializeField] public List<GSUnitProduct> Products = new List<GSUnitProduct>();

        /// <summary>
        /// The squad object that is created; the units' components are added to it.
        /// </summary>
        [SerializeField] public GameObject SquadPrefab;

        private SquadBuildOrder _buildOrder;

        /// <summary>
        /// The order in training, or null.
        /// </summary>
        public SquadBuildOrder BuildOrder => _buildOrder;

        public void Awake()
        {
            NotificationCenter.Default.AddObserver(OnPlayerTurnStart, GSTurnManager.PlayerTurnStart);
        }

        public void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnPlayerTurnStart, GSTurnManager.PlayerTurnStart);
        }

        /// <summary>
        /// Starts training the order, unless another order is in training or this one is empty
        /// or already started.
        /// </summary>
        public bool TrainSquad(SquadBuildOrder buildOrder)
        {
            if (_buildOrder != null || buildOrder == null || buildOrder.Started)
            {
                return false;
            }

            if (!buildOrder.Start())
            {
                return false;
            }

            _buildOrder = buildOrder;
            return true;
        }

        private void OnPlayerTurnStart(Notification notification)
        {
            var loyal = GetComponent<GSLoyal>();
            if (_buildOrder == null || loyal == null || !ReferenceEquals(notification.UserInfo, loyal.Player))
            {
                return;
            }

            // A finished squad with no room to appear waits for a later turn.
            if (_buildOrder.AdvanceTurn() && CreateSquad(_buildOrder))
            {
                _buildOrder = null;
            }
        }

        private bool CreateSquad(SquadBuildOrder buildOrder)
        {
            var placeable = GetComponent<GSPlaceable>();
            if (SquadPrefab == null || placeable == null || placeable.Node == null || HexMap.Default == null)
            {
                return false;
            }

            var node = placeable.Node.Connections.FirstOrDefault(connection => !connection.IsBlocked(null));
            if (node == null)
            {
                return false;
            }

            var squad = Instantiate(SquadPrefab, node.Position, Quaternion.identity);

            var squadLoyal = squad.GetComponent<GSLoyal>();
            if (squadLoyal == null) squadLoyal = squad.AddComponent<GSLoyal>();
            squadLoyal.SetPlayer(GetComponent<GSLoyal>().Player);

            var squadPlaceable = squad.GetComponent<GSPlaceable>();
            if (squadPlaceable == null) squadPlaceable = squad.AddComponent<GSPlaceable>();
            HexMap.Default.Move(squadPlaceable, node);

            foreach (var product in buildOrder.QueuedUnits)
            {
                AddUnit(squad, product);
            }

            NotificationCenter.Default.PostNotification(SquadCreatedNotification, this, squad);
            return true;
        }

        /// <summary>
        /// Adds the unit component of the product's prefab to the squad, with the prefab's public
        /// values.
        /// </summary>
        private static void AddUnit(GameObject squad, GSUnitProduct product)
        {
            var source = product.Prefab != null ? product.Prefab.GetComponent<GSUnit>() : null;
            if (source == null)
            {
                return;
            }

            var unit = squad.AddComponent(source.GetType());
            foreach (var field in source.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                field.SetValue(unit, field.GetValue(source));
            }
        }
    }
}
