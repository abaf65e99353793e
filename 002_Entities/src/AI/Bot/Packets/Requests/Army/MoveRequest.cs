/*
 * Orders the squad from the bag to a fixed position. The request finishes when the squad reports
 * done and fails, after releasing the placeholder, when it is destroyed.
 */
using AI.Bot.Packets.Bindings;
using AI.Bot.Squads.Orders;
using UnityEngine;
namespace AI.Bot.Packets.Requests.Army {
    /// <summary>
    /// Moves a squad to a position. It does not seal the squad, and it unsubscribes from it when
    /// the squad is done or destroyed.
    /// </summary>
    public class MoveRequest : ArmyRequest {
        private Vector2 _position;

        public MoveRequest(Bot bot, Vector2 position, int priority = 0) : base(bot, priority) {
            _position = position;
            bot.GetArmyAgent().PopulateSquadPrecedens();
        }

        public override void OnPerform() {
            // Relies on the SquadRequirement from ArmyRequest having filled RequestBag.Squad.
            RequestBag.Squad.Value.Move(_position);
            RequestBag.Squad.Value.DoneDelegates += SquadDone;
            RequestBag.Squad.Value.DestroyedDelegates += SquadDestroyed;
        }

        protected void SquadDone() {
            Unsubscribe();
            Finish();
        }

        protected void SquadDestroyed() {
            Unsubscribe();
            RequestBag.Squad.ResetPlaceholder();
            Fail();
        }

        protected void Unsubscribe() {
            // A squad whose Value is gone cannot be unsubscribed, so that case is skipped.
            if (RequestBag.Squad.Value != null) {
                RequestBag.Squad.Value.DoneDelegates -= SquadDone;
                RequestBag.Squad.Value.DestroyedDelegates -= SquadDestroyed;
            }
        }

        public override void Update() { }
        public override bool NeedRequirees() {
            return false;
        }

        protected override void OnFinish() { }
        protected override void OnFail() { }
    }
}
