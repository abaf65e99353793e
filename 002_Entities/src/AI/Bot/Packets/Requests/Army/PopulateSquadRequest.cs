/*
 * Adds one unit of a given product to a squad. A UnitRequirement placed at the squad's position
 * supplies the unit in the bag. OnPerform then assigns the unit to the squad, records this
 * request's priority on it and finishes at once. Requests for the same product and squad compare
 * equal, so they can be merged.
 */
using AI.Bot.Agents;
using AI.Bot.Packets.Bindings;
using AI.Bot.Requirements;
using Configuration.Product;

namespace AI.Bot.Packets.Requests.Army {
    public class PopulateSquadRequest : Request {
        public SquadResource Squad;
        private UnitRequirement _unitRequirement;

        public PopulateSquadRequest(Bot bot, SquadResource squad, UnitProduct product, int priority = 0) : base(bot, priority) {
            Squad = squad;

            _unitRequirement = new UnitRequirement(this, product, Squad.Value.Position);
            
            RequestBag.Product = product;

            RequestBag.Squad = Squad;

            Requirement.AddRequirement(_unitRequirement);
        }

        public void IncludeGuards() {
            // Sets the unit requirement's Precedens flag.
            _unitRequirement.Precedens = true;
        }

        public override void OnPerform() {
            // Goes through UnitResource.Squad, which takes the unit out of any previous squad and
            // adds it to this one.
            RequestBag.Unit.Squad = Squad;
            RequestBag.Unit.Priority = Priority;
            Finish();
        }

        public override Agent GetAgent() {
            return Bot.GetComponent<ArmyAgent>();
        }

        public override bool Compare(RequestBag requestBag) {
            // Matches when both the product and the squad binding are the same.
            return requestBag.Product == GetRequestBag().Product && requestBag.Squad == GetRequestBag().Squad;
        }

        public override int GetIconIndex() {
            return 7;
        }

        public override bool NeedRequirees() {
            return false;
        }

        protected override void OnFinish() { }
        protected override void OnFail() { }

        public override void Update() { }
    }
}
