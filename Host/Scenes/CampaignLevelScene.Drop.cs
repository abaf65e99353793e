using EventManagement.Events;
using EventManagement.Flows;
using EventManagement.Flows.Behavioral;
using Host.Configs;
using UnityEngine;

namespace Host.Scenes
{
    /// <summary>
    /// The level with the transport drop: the player's Gunship waits by his base with a Knight and a Swordsman aboard
    /// (carried: out of play and out of sight), and a flow with a DropUnitsFlowUnit, started by a timer soon after the
    /// level begins, tells it to drop them (Entities.Units.Order.Gunship drops them one by one, just below it).
    /// </summary>
    public static partial class CampaignLevelScene
    {
        public const string DropLevel = "ChaosLevel02";
        public static readonly Vector2 DropPoint = new Vector2(20, 8);
        public const float DropTime = 3f;

        private static void MakeDrop(Player human, GameObject script)
        {
            var gunship = (Entities.Units.Order.Gunship)Place(Races.Gunship, human, DropPoint, "Gunship");
            foreach (var (product, name) in new[] { (Races.Veteran, "Knight"), (Races.Soldier, "Swordsman") })
            {
                var unit = (Entities.Units.Unit)Place(product, human, DropPoint, name);
                unit.SetActive(false);
                unit.gameObject.SetActive(false);
                gunship.Units.Add(unit);
            }

            var flow = Child<Flow>(script, "DropFlow");
            var drop = flow.gameObject.AddComponent<DropUnitsFlowUnit>();
            drop.UnitTrigger = FlowUnitTrigger.FlowStart;
            drop.Unit.Add(gunship);
            var timer = Child<TimerEvent>(script, "DropTimer");
            timer.TriggerTime = DropTime;
            Starts(timer, flow);
        }
    }
}
