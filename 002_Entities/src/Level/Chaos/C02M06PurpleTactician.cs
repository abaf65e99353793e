/*
 * Level-specific bot tactician. Init queues a repeating "Attack" order whose GetAttackRequest
 * builds a new AttackRequest against the chosen player, using 400, 500 and 0.
 */
using AI.Bot.Packets.Requests.Army;
using AI.Bot.Packets;
using AI.Bot.Tacticians;

namespace Level.Chaos {
    public class C02M06PurpleTactician : Tactician {

        protected override void Init() {
            PendingOrders.Add(new RepeatingBuildOrderItem("Attack", GetAttackRequest, 400, 500, 0));
        }

        private Request GetAttackRequest() {
            return new AttackRequest(Bot, ChoosePlayerToAttack(), 3);
        }
    }
}
