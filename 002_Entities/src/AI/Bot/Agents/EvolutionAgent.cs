/*
 * Each managing update queues tier upgrades for every main building, then research for every met
 * Upgrade node. Upgrades not listed in Bot.AllowdUpgrades, and requests the production agent
 * already has, are skipped. The agent owns no entities: Distribute and Abandon refuse everything,
 * and Clear does nothing.
 */
using System.Linq;
using AI.Bot.Packets.Requests;
using AI.Bot.Packets;

namespace AI.Bot.Agents
{
    public class EvolutionAgent : Agent
    {
        public override void ManagingUpdate()
        {
            BaseTier();
            UpgradeResearch();
        }

        public void BaseTier()
        {
            // First() throws if the tech tree has no MainBuilding node. Only main buildings of
            // that first node's product are considered.
            var mainBuildingTechNode = Player.TechTree.GetNodes(Dependencies.DependencyTag.MainBuilding).First();
            var nodes = Player.TechTree.GetNodes(Dependencies.DependencyTag.TierUpgrade);

            foreach (var mainBuilding in Player.GetLoyals(mainBuildingTechNode.Product))
            {
                foreach (var node in nodes)
                {
                    if (!Bot.AllowdUpgrades.Contains(node.Product as Configuration.Product.Upgrades.UpgradeProduct))
                    {
                        continue;
                    }

                    // Availability is checked per main building, so one building can be offered an
                    // upgrade that another cannot yet take.
                    if (!Player.TechTree.IsAvailableForProduction(node, Player, mainBuilding.GetComponent<Entities.Entity>()))
                    {
                        continue;
                    }

                    // Priority is -Complexity + 1, which is one above a research request of the
                    // same complexity. For example, complexity 2 gives -1 here and -2 for
                    // research.
                    var request = new UpgradeTierRequest(Bot, mainBuilding.GetComponent<Entities.Components.Production>(), node.Product as Configuration.Product.Upgrades.UpgradeProduct, -node.Complexity + 1);
                    if (!Bot.GetProductionAgent().HasExistingRequest(request))
                    {
                        Bot.AddRequest(request);
                    }
                }
            }
        }

        public void UpgradeResearch()
        {
            // Only nodes whose dependencies the player already meets are returned, so research is
            // requested as soon as it becomes possible.
            var nodes = Player.TechTree.GetMetTechNodes(Player, Dependencies.DependencyTag.Upgrade);
            foreach (var node in nodes)
            {
                if (!Bot.AllowdUpgrades.Contains(node.Product as Configuration.Product.Upgrades.UpgradeProduct))
                {
                    continue;
                }

                // A research request is added only when the production agent has no matching one,
                // which keeps this per-update loop from piling up duplicates.
                var request = new ResearchRequest(Bot, node.Product as Configuration.Product.Upgrades.UpgradeProduct, -node.Complexity);
                if (!Bot.GetProductionAgent().HasExistingRequest(request))
                {
                    Bot.AddRequest(request);
                }
            }
        }

        public override void Clear()
        {
        }

        public override bool Distribute(Entities.Components.Loyal loyal)
        {
            return false;
        }

        public override bool Abandon(Entities.Components.Loyal loyal)
        {
            return false;
        }
    }
}
