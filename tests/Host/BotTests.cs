using System.Linq;
using AI.Bot;
using AI.Bot.Packets.Requests.Army;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Units;
using Host.Configs;
using Maps;
using Services;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>The bot AI driven through its own requests, as the console's `attack` command and the tacticians drive it.</summary>
    [Collection("Engine")]
    public class BotTests
    {
        [Fact]
        public void AttackRequestSendsTheBotsSquadAtTheEnemyBase()
        {
            using (var game = new SkirmishGame())
            {
                var ai = PlayerManager.Default.GetAllPlayers().Single(p => p.PlayerName == "Player1");
                var bot = ai.GetComponent<Bot>();
                // A finished barracks lets the army agent fill its squad with the soldiers the bot owns.
                var barracks = Object.Instantiate(Races.Barracks.Prefab);
                Map.Default.Place(barracks.GetComponent<global::Placeable>(), new Vector2(44, 54), true);
                barracks.GetComponent<Loyal>().SetPlayer(ai);
                var soldiers = Enumerable.Range(0, 4).Select(i =>
                {
                    var unit = Races.Soldier.Create(ai);
                    Map.Default.Place(unit, new Vector2(44 + i, 44), true);
                    return unit;
                }).ToList();
                game.Frames(200);
                var army = bot.GetArmyAgent();
                Assert.Equal(4, army.UnitCollection.Count());

                bot.AddRequest(new AttackRequest(bot, game.Human));
                game.Frames(1200);

                var squad = army.SquadCollection.Single(s => s.Count() > 0);
                Assert.True(squad.Value.Sealed && squad.HasRequest(), "the squad is not on the attack");
                Assert.Equal(4, squad.Count());
                var townHall = game.Owned(game.Human).OfType<Building>().Single();
                var far = soldiers.Where(s => Vector2.Distance(s.transform.position, townHall.transform.position) > 10).ToList();
                Assert.True(far.Count == 0, "soldiers still far from the enemy base: " + string.Join(" ", far.Select(s => (Vector2)s.transform.position)));
            }
        }
    }
}
