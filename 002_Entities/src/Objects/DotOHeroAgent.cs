/*
 * Runs one player's heroes as a bot. Every two seconds it queues the first allowed hero that is
 * neither alive nor already produced, if the player can afford it, spends hero points and skills,
 * and sends idle heroes attack-moving toward a point near the front. An "Entity.Attacked"
 * notification about an owned or allied entity sends idle heroes to that entity instead. Both
 * paths share _newOrdersPauseTime, so a reaction to an attack delays all periodic work for five
 * seconds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Abilities.Response;
using AI.Behaviors.Attack;
using AI.Bot.Agents;
using Assemblies.Common.Enums;
using Configuration.Product;
using Entities;
using Entities.Buildings;
using Entities.Buildings.Order;
using Entities.Components;
using Entities.Components.Control;
using EventManagement.Flows;
using Services;
using HeroProduct = Configuration.Product.HeroProduct;

namespace Objects
{
    public class DotOHeroAgent : MonoBehaviour
    {
        [SerializeField]
        private Player _player;

        [SerializeField]
        private FlowPlaceholder _heroStartPlaceholder;
        [SerializeField]
        private FlowPlaceholder _enemyStartPlaceholder;

        /// <summary>
        /// Countdown shared by Update and the attack handler; while it is positive, Update does
        /// nothing.
        /// </summary>
        private float _newOrdersPauseTime = 0;

        void OnEnable()
        {
            NotificationCenter.Default.AddObserver(OnEntityAttackedNotification, "Entity.Attacked");
        }

        void OnDisable()
        {
            // The observer is removed both on disable and on destroy, and is added again on the
            // next enable.
            NotificationCenter.Default.RemoveObserver(OnEntityAttackedNotification, null);
        }

        void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnEntityAttackedNotification, null);
        }

        private void OnEntityAttackedNotification(Notification notification)
        {
            Entity attacked = ((EntityAttacked)notification.UserInfo).Entity;
            if (attacked != null && _player.IsOwnedOrAlly(attacked.GetComponent<Loyal>()))
            {
                // Only heroes that are not busy get the new order, so busy heroes keep their
                // current tasks.
                List<Commanded> idles = _player.GetLoyals<Heroic>().Select(h => h.GetComponent<Commanded>()).Where(c => !c.IsBusy()).ToList();
                if (idles.Count == 0)
                    return;

                foreach (Commanded idle in idles)
                    idle.QueueTask(new BehaviorTask(idle.GetBehavior<AttackMoveBehavior>(), new AI.ParameterBag((Vector2)attacked.transform.position)), false);

                // Holds off Update's periodic orders for 5 seconds so the defending heroes are not
                // sent elsewhere right away.
                _newOrdersPauseTime = 5;
            }
        }

        private void Update()
        {
            if (_player == null)
                return;

            _newOrdersPauseTime -= Time.deltaTime;
            if (_newOrdersPauseTime > 0)
                return;
            _newOrdersPauseTime = 2;

            // Picks the first allowed hero whose ID matches no living hero and that is not in
            // ProducedHeroes.
            HeroProduct hero = _player.AllowdHeroes.FirstOrDefault(ah => _player.LivingHeroes.All(h => h.ID != ah.ID) && !_player.ProducedHeroes.Contains(ah));
            if (hero != null && _player.HasEnoughResources(hero.Cost))
            {
                // The order goes to the first HeroProduction the player owns; with none, nothing
                // is queued.
                HeroProduction heroProduction = _player.GetLoyals<HeroProduction>().FirstOrDefault();
                if (heroProduction != null)
                    heroProduction.GetComponent<Production>().QueueTask(new ProductionTask(hero), false);
            }

            foreach (Heroic h in _player.GetLoyals<Heroic>())
            {
                HeroAgent.DistributeHeroPoints(h);
                HeroAgent.ChooseSkill(h);
            }

            List<Commanded> idle = _player.GetLoyals<Heroic>().Select(h => h.GetComponent<Commanded>()).Where(c => !c.IsBusy()).ToList();
            if (idle.Count == 0)
                return;

            // The target is computed once from the first idle hero's position and shared by all
            // idle heroes.
            Vector2 attackMovePosition = GetAttackMovePosition(idle.First().transform.position);
            foreach (Commanded heroCommanded in idle)
                heroCommanded.QueueTask(new BehaviorTask(heroCommanded.GetBehavior<AttackMoveBehavior>(), new AI.ParameterBag(attackMovePosition)), false);
        }

        private Vector2 GetAttackMovePosition(Vector2 currentPosition)
        {
            // Buildings are sorted with the farthest from the hero start first. The method picks
            // the first one more than 1 unit from a point 3 units behind the hero (away from the
            // enemy start) and returns a spot 3 units past it toward the enemy start. Without such
            // a building it falls back to the hero start.
            IOrderedEnumerable<Building> orderedByDistanceFromHeroes = GetAllRelevantBuildings(_player).OrderByDescending(b => Vector2.Distance(b.transform.position, _heroStartPlaceholder.transform.position));

            Vector2 assumedOrderPosition = Vector2.MoveTowards(currentPosition, _enemyStartPlaceholder.transform.position, -3);
            Building last = orderedByDistanceFromHeroes.FirstOrDefault(b => Vector2.Distance(assumedOrderPosition, b.transform.position) > 1);
            if (last != null)
                return Vector2.MoveTowards(last.transform.position, _enemyStartPlaceholder.transform.position, 3);

            return _heroStartPlaceholder.transform.position;
        }

        private List<Building> GetAllRelevantBuildings(Player player)
        {
            // Collects the player's own buildings plus those of PlayerB in each ally relation.
            List<Building> result = new List<Building>(_player.GetBuildings());
            PlayerManager.Default.GetPlayersRelations(player, Relation.Ally).ForEach(pr =>
            {
                result.AddRange(pr.PlayerB.GetBuildings());
            });
            return result;
        }
    }
}
