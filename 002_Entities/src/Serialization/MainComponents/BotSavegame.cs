/*
 * Captures an AI bot's runtime state (its enabled flag, the tactician's timer and pending build
 * orders, its squads with their member units, and its pending attack requests) into storable
 * records, then replays that state onto freshly created objects. Restoring happens in two phases.
 * OnAwakeSetupBot applies the enabled flag and hands OnInitBot to the bot through initAction.
 * OnInitBot then restores the tactician fields, recreates the squads, rebuilds the attack requests
 * against those squads, and finally reconciles the build orders. Saved objects are matched back to
 * live ones by string Uids, names and Ids.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Bot;
using AI.Bot.Agents;
using AI.Bot.Configs;
using AI.Bot.Packets.Bindings;
using AI.Bot.Packets.Requests.Army;
using AI.Bot.Squads;
using AI.Bot.Tacticians;
using Entities.Units;
using JetBrains.Annotations;
using Services;
using UnityEngine;

namespace Serialization.MainComponents
{
    public class BotSave : IStorable
    {
        [Store, UsedImplicitly] public bool Enabled;

        [Store, UsedImplicitly] public BotTacticianSave Tactician;

        [Store, UsedImplicitly] public List<SquadSave> SquadSaves = new List<SquadSave>();

        [Store, UsedImplicitly] public List<AttackRequestSave> AttackRequestSaves = new List<AttackRequestSave>();

        public BotSave()
        {
        }

        public BotSave(Bot bot)
        {
            // isActiveAndEnabled is stored, so a bot whose GameObject is inactive is saved as
            // disabled even when the component itself is enabled.
            Enabled = bot.isActiveAndEnabled;

            var tactician = bot.GetComponent<Tactician>();
            // Without a Tactician component this field stays null, and OnAwakeSetupBot then
            // returns before setting initAction.
            if (tactician != null)
            {
                Tactician = new BotTacticianSave(tactician);
            }

            // Save squades
            var armyAgent = bot.GetArmyAgent();
            if (armyAgent != null)
            {
                // Each squad is stored with the Uids of its units, so its membership can be
                // rebuilt on load.
                foreach (var squad in armyAgent.SquadCollection)
                {
                    SquadSaves.Add(new SquadSave(squad));
                }
                var requests = armyAgent.GetRequests();
                foreach (var request in requests)
                {
                    // Only AttackRequest entries are kept; requests of any other type are not
                    // saved.
                    if (request is AttackRequest)
                    {
                        AttackRequestSaves.Add(new AttackRequestSave(request as AttackRequest));
                    }
                }
            }
        }

        /// <summary>
        /// First restore phase. It returns early when the saved bot was disabled or no enabled
        /// tactician was saved; in those cases initAction is not set here, so OnInitBot does not
        /// run by this route.
        /// </summary>
        public void OnAwakeSetupBot(Bot bot)
        {
            bot.enabled = Enabled;

            if (!bot.enabled)
                return;

            if (!(Tactician != null && Tactician.Enabled))
                return;

            // OnInitBot is handed to the bot to run later instead of being called now.
            bot.initAction = OnInitBot;
        }

        public void OnInitBot(Bot bot)
        {
            var tactician = bot.GetComponent<Tactician>();
            if (tactician != null && Tactician != null)
            {
                Tactician.OnAwakeSetupTactician(tactician);
            }

            // Squads must be added before attack requests are rebuilt. CreateAttackRequest looks
            // up its squad by Uid in the army agent's SquadCollection and drops the request when
            // that squad is missing.
            foreach (var squadSave in SquadSaves)
            {
                squadSave.OnAwakeSetupSquad(bot);
            }

            foreach (var attackRequestSave in AttackRequestSaves)
            {
                attackRequestSave.CreateAttackRequest(bot);
            }

            // Pending build orders are reconciled last, after the tactician's scalar fields and
            // the squads are in place.
            if (tactician != null && Tactician != null)
            {
                Tactician.OnInitBot(bot);
            }
        }
    }

    public class BotTacticianSave : IStorable
    {
        [Store, UsedImplicitly] public bool Enabled;

        [Store, UsedImplicitly] public float InternalTime;

        [Store, UsedImplicitly] public int AttackSequenceIndex;

        [Store, UsedImplicitly] public List<BuildOrderItemSave> BuildOrderItems = new List<BuildOrderItemSave>();

        public BotTacticianSave()
        {
        }

        /// <summary>
        /// Snapshot of the tactician's internal timer, its position in the attack-player sequence,
        /// and the Id and process time of each pending build order.
        /// </summary>
        public BotTacticianSave(Tactician tactician)
        {
            Enabled = tactician.isActiveAndEnabled;

            InternalTime = tactician.InternalTime;

            AttackSequenceIndex = tactician.NextAttackPlayerSequenceIndex;

            foreach (var buildOrderItem in tactician.PendingOrders)
            {
                BuildOrderItems.Add(new BuildOrderItemSave(buildOrderItem));
            }
        }

        /// <summary>
        /// Copies the scalar fields only; build orders are handled later by OnInitBot, against the
        /// tactician's live pending list.
        /// </summary>
        public void OnAwakeSetupTactician(Tactician tactician)
        {
            tactician.enabled = Enabled;
            tactician.InternalTime = InternalTime;
            tactician.NextAttackPlayerSequenceIndex = AttackSequenceIndex;
        }

        public void OnInitBot(Bot bot)
        {
            Tactician tactician = bot.GetComponent<Tactician>();

            foreach (var buildOrderItem in BuildOrderItems)
            {
                buildOrderItem.OnSetupOrder(tactician);
            }

            // After the saved process times are restored, each pending order whose CanRemove
            // returns true for the saved InternalTime is dropped from the list.
            tactician.PendingOrders.RemoveAll(item => item.CanRemove(InternalTime));
        }

        public void OnDeserialized()
        {
        }
    }

    public class BuildOrderItemSave : IStorable
    {
        [Store, UsedImplicitly] public string Id;

        [Store, UsedImplicitly] public float ProcessTime;

        public BuildOrderItemSave()
        {
        }

        public BuildOrderItemSave(BuildOrderItem item)
        {
            Id = item.Id;
            ProcessTime = item.ProcessTime;
        }

        public void OnSetupOrder(Tactician tactician)
        {
            // Matches by Id against the tactician's current pending orders; with duplicate Ids
            // only the first item is updated, and when nothing matches the saved time is ignored.
            BuildOrderItem buildOrderItem = tactician.PendingOrders.FirstOrDefault(item => item.Id == Id);
            if (buildOrderItem != null)
            {
                buildOrderItem.ProcessTime = ProcessTime;
            }
        }
    }

    public class AttackRequestSave : IStorable
    {
        [Store, UsedImplicitly] public string SquadUid;
        [Store, UsedImplicitly] public int Priority;
        [Store, UsedImplicitly] public string AttackPlayer;
        [Store, UsedImplicitly] public string Uid;
        [Store, UsedImplicitly] public Vector2 Destination;

        public AttackRequestSave()
        {

        }

        public AttackRequestSave(AttackRequest request)
        {
            AttackPlayer = request.AttackPlayer.PlayerName;
            Priority = request.GetPriority();
            Uid = request.Uid;
            // Squad Uid and destination are captured only when the request bag holds a squad;
            // otherwise they keep their defaults of null and a zero vector.
            if (request.RequestBag.Squad != null)
            {
                SquadUid = request.RequestBag.Squad.Value.Uid;
                Destination = request.RequestBag.Squad.Value.Destination;
            }
        }

        /// <summary>
        /// Rebuilds the request by resolving the player by name and the squad by Uid; if either
        /// lookup fails, a warning is logged and no request is added.
        /// </summary>
        public void CreateAttackRequest(Bot bot)
        {
            Player player = PlayerManager.Default.GetPlayerByName(AttackPlayer);
            if (player == null)
            {
                Debug.LogWarning("Selected player to attack was not in the list of available players");
                return;
            }

            RequestableResourceCollection<Squad, SquadResource> squadcollection = bot.GetArmyAgent().SquadCollection;
            var squadResource = squadcollection.FirstOrDefault(resource => resource.Value.Uid == SquadUid);
            if (squadResource == null)
            {
                Debug.LogWarning("Selected squad set attack was not in the list of available squads");
                return;
            }

            // The nested RequestBag initializer has no new, so it sets Squad and Position on the
            // bag the constructor already created; the saved Uid replaces the one the constructor
            // assigned.
            var attackRequest = new AttackRequest(bot, player, 3) {
                Uid = Uid,
                RequestBag = {Squad = squadResource, Position = Destination}
            };
            bot.AddRequest(attackRequest);
        }
    }

    public class SquadSave : IStorable
    {
        [Store, UsedImplicitly] public string Uid;

        [Store, UsedImplicitly] public Vector2 RegroupPosition;

        [Store, UsedImplicitly] public int SquadTemplateIndex;

        [Store, UsedImplicitly] public bool Busy;

        [Store, UsedImplicitly] public List<string> Units = new List<string>();

        public SquadSave()
        {
        }

        /// <summary>
        /// Stores the Uid of the unit behind each micro manager, along with the squad's regroup
        /// point, template index and busy flag.
        /// </summary>
        public SquadSave(SquadResource squadResource)
        {
            foreach (MicroManager microManager in squadResource.Value.Managers)
            {
                Units.Add(microManager.Unit.Uid);
            }

            RegroupPosition = squadResource.Value.RegroupPosition;
            Uid = squadResource.Value.Uid;
            SquadTemplateIndex = squadResource.SquadTemplateIndex;
            Busy = squadResource.Value.IsBusy();
        }

        /// <summary>
        /// Recreates the squad at its saved regroup position, registers it with the army agent of
        /// the Bot on the bot's player, and reattaches the saved units found in
        /// bot.GetArmyAgent().UnitCollection.
        /// </summary>
        public void OnAwakeSetupSquad(Bot bot)
        {
            Bot playerBot = bot.GetPlayer().GetComponent<Bot>();
            ArmyAgent armyAgent = playerBot.GetArmyAgent();

            SquadResource squadResource = new SquadResource(new Squad(bot.GetPlayer(), RegroupPosition));

            // Falls back to the first template when the saved index is past the end of the list.
            // For example, index 4 with 3 templates uses template 0; with no templates at all,
            // SquadTemplate gets null.
            squadResource.SquadTemplate = SquadTemplateIndex < armyAgent.SquadTemplates.Count ? armyAgent.SquadTemplates[SquadTemplateIndex] : armyAgent.SquadTemplates.FirstOrDefault();
            squadResource.Value.Uid = Uid;
            squadResource.Value.Busy = Busy;
            armyAgent.SquadCollection.AddResource(squadResource);

            foreach (var unit in Units)
            {
                UnitResource unitResource = bot.GetArmyAgent().UnitCollection.FirstOrDefault(resource => resource.Value.Uid == unit);
                // Units whose Uid no longer exists are skipped; each unit that is found is
                // reassigned to the new squad.
                if (unitResource == null) continue;

                unitResource.Squad = squadResource;
            }
        }
    }
}
