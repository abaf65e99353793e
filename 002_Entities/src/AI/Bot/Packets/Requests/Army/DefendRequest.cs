/*
 * Defends a position with the squad from the bag, taking its priority from the position's
 * Severity. The squad is sealed and ordered to defend. When it is done, the request unsubscribes,
 * unseals it and finishes; when it is destroyed, the request releases its placeholder and fails.
 * Unlike an attack, the squad keeps its placeholder while it defends.
 */
using AI.Bot.Packets.Bindings;
using AI.Bot.Requirements;
using UnityEngine;
namespace AI.Bot.Packets.Requests.Army {
    public class DefendRequest : ArmyRequest {
        private Agents.DefensePosition _defensePosition;

        public DefendRequest(Bot bot, Agents.DefensePosition defensePosition) : base(bot, defensePosition.Severity) {
            _defensePosition = defensePosition;
            bot.GetArmyAgent().PopulateSquadPrecedens();
        }

        public override void OnPerform() {
            Debug.Log("Defend Request Perform");
            // The bag is filled by the SquadRequirement added in ArmyRequest; an empty bag here
            // throws.
            if (RequestBag.Squad == null)
                throw new System.Exception("Request bag was not filled with Squad");

            RequestBag.Squad.Value.Seal();
            
            RequestBag.Squad.Value.Defend(_defensePosition.Position);
            RequestBag.Squad.Value.DoneDelegates += SquadDone;
            RequestBag.Squad.Value.DestroyedDelegates += SquadDestroyed;
        }

        protected void SquadDone() {
            Unsubscribe();
            // Reverses the Seal from OnPerform before finishing.
            RequestBag.Squad.Value.Unseal();
            Finish();
        }

        protected void SquadDestroyed() {
            Unsubscribe();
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

        public override bool NeedRequirees() {
            return false;
        }

        protected override void OnFinish() { }
        protected override void OnFail() { }
    }
}
