/*
 * Level-specific bot tactician. Init queues a repeating "Attack" order that calls
 * GetAttackRequest, which builds a new AttackRequest against the chosen player with argument 3.
 */
using AI.Bot.Packets.Requests.Army;
using AI.Bot.Packets;
using AI.Bot.Tacticians;

namespace Level.Chaos {
    public class C02M06BrownTactician : Tactician {

        protected override void Init() {
            PendingOrders.Add(new RepeatingBuildOrderItem("Attack", GetAttackRequest, 300, 400, 0));
        }

        private Request GetAttackRequest() {
            return new AttackRequest(Bot, ChoosePlayerToAttack(), 3);
        }
    }
}
