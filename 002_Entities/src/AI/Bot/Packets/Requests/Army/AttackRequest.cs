/*
 * Sends the squad from the bag to attack, either a fixed position or a target that the Tactician
 * picks for a player. It follows a waypoint guide for the template's layer when one exists and
 * otherwise attacks directly. After sending, it releases the placeholder, seals the squad and
 * listens for done and destroyed. When the squad is done, a player attack is sent again toward a
 * new target until none is found; destruction makes the request fail.
 */
using AI.Bot.Squads;
using AI.Bot.Squads.Orders;
using AI.Bot.Tacticians;
using Assemblies.Common.Enums;
using Maps;
using Maps.Components;
using UnityEngine;
using Services;
using Entities.Units;
namespace AI.Bot.Packets.Requests.Army {
    public class AttackRequest : ArmyRequest {
        public const string SendingSquadToAttackNotification = "AttackRequest.SendingSquadToAttackNotification";
        private string _uid;
        private Player _player;
        private Vector2 _position;

        public AttackRequest(Bot bot, Player player, int priority = 3) : base(bot, priority) {
            _player = player;
            bot.GetArmyAgent().PopulateSquadPrecedens();
        }

        public AttackRequest(Bot bot, Vector2 position, int priority = 3) : base(bot, priority) {
            _position = position;
            bot.GetArmyAgent().PopulateSquadPrecedens();
        }

        public string Uid {
            get {
                // Created lazily as a random GUID and stable after that, unless it is set.
                return _uid ?? (_uid = System.Guid.NewGuid().ToString());
            }
            set {
                _uid = value;
            }
        }

        public Player AttackPlayer {
            get {
                return _player;
            }
        }

        public Player AttackPosition {
            get {
                return _player;
            }
        }
        
        public override bool NeedRequirees() {
            return false;
        }

        public override void OnPerform() {
            if (RequestBag.Squad == null) 
                throw new System.Exception("Request bag was not filled with Squad");

            // With no target found, the request finishes at once and never subscribes to the
            // squad.
            if (!_sendSquadOnAttack()) {
                Finish();
                return;
            }

            // The notification goes out only when the bot's player is an enemy of the active
            // player and the squad's order is an AttackSquadOrder, and it carries that order's
            // target position.
            if (PlayerManager.Default.GetRelationBetweenActiveAnd(Bot.GetPlayer()) == Relation.Enemy) {
                var order = RequestBag.Squad.Value.SquadOrder as AttackSquadOrder;
                
                if(order != null)
                    NotificationCenter.Default.PostNotification(SendingSquadToAttackNotification, this, order.GetTargetPosition());
            }
            
            RequestBag.Squad.ResetPlaceholder();
            RequestBag.Squad.Value.Seal();
            RequestBag.Squad.Value.DoneDelegates += SquadDone;
            RequestBag.Squad.Value.DestroyedDelegates += SquadDestroyed;
        }

        private bool _sendSquadOnAttack() {
            var attackPosition = _position;

            // A zero position means player mode, so the Tactician chooses the target; a target
            // within 0.1 of the origin counts as none.
            if (_position == Vector2.zero) {
                attackPosition = Bot.GetComponent<Tactician>().GetAttackTarget(_player);    
            }
            
            if (attackPosition.magnitude < .1f) return false;

            var squadPosition = RequestBag.Squad.Value.Position;
            // A bag position with a length over 1 replaces the starting point once and is then
            // zeroed, so later re-sends start from the squad itself.
            if (RequestBag.Position.magnitude > 1) {
                squadPosition = RequestBag.Position;
                RequestBag.Position = Vector2.zero;
            }
            
            // Ground is used when the squad has no template.
            var layer = Layer.Ground;
            if (RequestBag.Squad.SquadTemplate != null) {
                layer = RequestBag.Squad.SquadTemplate.Layer;
            }
            
            var guide = Bot.GetComponent<Tactician>().GetWaypointGuide(attackPosition, squadPosition, layer);

            if (guide != null) {
                RequestBag.Squad.Value.Attack(guide);
                return true;
            }

            RequestBag.Squad.Value.Attack(attackPosition);
            return true;
        }

        protected void SquadDone() {
            // With a fixed position, _player is null, so the first done finishes the request. In
            // player mode the squad is sent again, and the request finishes only when no target is
            // left.
            if (Bot == null || _player == null || !_sendSquadOnAttack()) {
                Unsubscribe();
                Finish();
            }
        }

        protected void SquadDestroyed() {
            Unsubscribe();
            // Releases the placeholder before Fail so the slot can be reused.
            RequestBag.Squad.ResetPlaceholder();
            Fail();
        }

        protected void Unsubscribe() {
            if (RequestBag.Squad.Value != null) {
                RequestBag.Squad.Value.DoneDelegates -= SquadDone;
                RequestBag.Squad.Value.DestroyedDelegates -= SquadDestroyed;
            }
        }

        public override void Update() { }

        protected override void OnFinish() { }
        protected override void OnFail() { }
    }
}
