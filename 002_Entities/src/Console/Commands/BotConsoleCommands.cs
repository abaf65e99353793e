/*
 * Console commands that push requests onto a bot's queue: one orders a named bot to attack a named
 * player, and the other makes the first enabled bot train from the first soldier node of its tech
 * tree.
 */
using System;
using System.Linq;
using AI.Bot;
using AI.Bot.Packets.Requests;
using AI.Bot.Packets.Requests.Army;
using Configuration.Product;
using Dependencies;
using Services;

namespace Console.Commands
{
    public class BotConsoleCommands
    {
        public class BotAttackPlayerCommand : AConsoleCommand
        {
            public override string Name => "attack";
            public override string Description => "Instructs bot to attack a player <bot player name> <target player name> <(optional) route index>";

            public override string Execute(string[] parameters)
            {
                string botName = parameters[0];
                string playerName = parameters[1];

                int routeIndex = 0;

                if (parameters.Length > 2)
                {
                    routeIndex = int.Parse(parameters[2]);
                }
                
                // Both lookups match the GameObject name exactly and throw through First when no
                // player matches; parameters[0] and [1] must be present.
                var bot = PlayerManager.Default.GetAllPlayers().First(player1 => player1.name == botName).GetComponent<Bot>();
                var targetPlayer = PlayerManager.Default.GetAllPlayers().First(player1 => player1.name == playerName).GetComponent<Player>();

                bot.AddRequest(new AttackRequest(bot, targetPlayer, 3));

                // Returns the base done text once the request is queued.
                return base.Execute(parameters);
            }
        }
        
        public class TrainCommand : AConsoleCommand
        {
            public override string Name => "train";
            public override string Description => "Instructs bot to train a soldier";

            public override string Execute(string[] parameters)
            {
                // Picks the first player whose Bot is enabled, and the first soldier node of that
                // player's tech tree.
                var player = PlayerManager.Default.GetAllPlayers().First(x => x.GetComponent<Bot>() != null && x.GetComponent<Bot>().enabled);
                // First throws if the tech tree has no soldier node; a product that is not a
                // UnitProduct reaches the requests as null.
                var node = player.TechTree.GetNodes(DependencyTag.Soldier).First();

                var bot = player.GetComponent<Bot>();

                // Four identical requests are queued on the same bot.
                bot.AddRequest(new TrainSoldierRequest(bot, node.Product as UnitProduct));
                bot.AddRequest(new TrainSoldierRequest(bot, node.Product as UnitProduct));
                bot.AddRequest(new TrainSoldierRequest(bot, node.Product as UnitProduct));
                bot.AddRequest(new TrainSoldierRequest(bot, node.Product as UnitProduct));
                return base.Execute(parameters);
            }
        }
    }
}
