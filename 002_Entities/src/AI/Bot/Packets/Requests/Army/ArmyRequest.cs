/*
 * Base for squad orders handled by the bot's ArmyAgent. Each request adds a SquadRequirement, so a
 * squad is in the bag before OnPerform runs. Compare accepts any bag, so two army requests of the
 * same type are always mergeable.
 */
using AI.Bot.Agents;
using AI.Bot.Packets.Bindings;
using AI.Bot.Requirements;

namespace AI.Bot.Packets.Requests.Army{
    public abstract class ArmyRequest : Request {
        protected SquadRequirement SquadRequirement;
        
        public ArmyRequest(Bot bot, int priority = 0) : base(bot, priority) {
            SquadRequirement = new SquadRequirement();
            
            Requirement.AddRequirement(SquadRequirement);
        }

        public override Agent GetAgent() {
            return Bot.GetComponent<ArmyAgent>();
        }
        
        /// <summary>
        /// Icon 3 for defending, 4 for every other army request.
        /// </summary>
        public override int GetIconIndex() {
            if (GetType() == typeof(DefendRequest)) {
                return 3;
            }

            return 4;
        }

        public override bool Compare(RequestBag bag) {
            return true;
        }

        protected override void OnFinish() { }
        protected override void OnFail() { }
    }
}
