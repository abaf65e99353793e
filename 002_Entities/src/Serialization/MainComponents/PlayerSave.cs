/*
 * Captures a player's resources, researched upgrades, hero lists and optional bot, and reapplies
 * them to a matching Player on load. Upgrades and heroes are stored as ID strings and looked up
 * again through the asset provider, so any ID that no longer resolves is skipped.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Bot;
using Configuration.Product;
using Configuration.Product.Upgrades;
using JetBrains.Annotations;
using Services;
using Supplies;
using Upgrades;

namespace Serialization.MainComponents
{
    public class PlayerSave : IStorable
    {
        [UsedImplicitly, Store] public List<string> ResearchedUpgrades = new List<string>();
        [UsedImplicitly, Store] public List<string> AllowedHeroes = new List<string>();
        [UsedImplicitly, Store] public List<string> MaintainedHeroes = new List<string>();
        [UsedImplicitly, Store] public string Name;
        [UsedImplicitly, Store] public int Gold;
        [UsedImplicitly, Store] public int Wood;
        [UsedImplicitly, Store] public BotSave Bot;
        [UsedImplicitly, Store] public string Uid;

        public PlayerSave()
        {
        }

        public PlayerSave(Player player)
        {
            Name = player.PlayerName;
            Gold = player.GetResourceStat(EResourceType.Gold);
            Wood = player.GetResourceStat(EResourceType.Wood);

            // Upgrades are saved only when the player has a PlayerUpgradeManager; otherwise the
            // list stays empty.
            PlayerUpgradeManager pum = player.GetComponent<PlayerUpgradeManager>();
            if (pum != null)
            {
                ResearchedUpgrades = pum.ResearchedUpgrades.Select(up => up.ID).ToList();
            }

            // Null hero entries are skipped, so only real heroes keep an ID.
            AllowedHeroes.AddRange(player.AllowdHeroes.Where(ah => ah != null).Select(ah => ah.ID));
            MaintainedHeroes.AddRange(player.MaintainedHeroes.Where(ah => ah != null).Select(ah => ah.ID));

            // Bot stays null for a player without a Bot component.
            Bot bot = player.GetComponent<Bot>();
            if (bot != null)
            {
                Bot = new BotSave(bot);
            }
        }

        /// <summary>
        /// Resources are reset first, then the player is enabled and its lists are restored.
        /// </summary>
        internal void OnAwakeSetupPlayer(Player player)
        {
            player.ResetResources(Gold, Wood);
            player.enabled = true;

            PlayerUpgradeManager pum = player.GetComponent<PlayerUpgradeManager>();
            if (pum != null)
            {
                // The researched list is cleared before refilling, so upgrades from the scene's
                // start state do not remain.
                pum.ResearchedUpgrades.Clear();
                foreach (string id in ResearchedUpgrades)
                {
                    UpgradeProduct upgradeProduct = ZallaraGameAssetProvider.Default.GetUpgradeProductWithIdentifier(id);
                    if (upgradeProduct != null)
                    {
                        pum.ResearchedUpgrades.Add(upgradeProduct);
                    }
                }
            }

            foreach (string id in AllowedHeroes)
            {
                HeroProduct heroProduct = ZallaraGameAssetProvider.Default.GetHeroProductWithIdentifier(id);
                if (heroProduct != null)
                {
                    // Allowed heroes go through AddAllowedHero, while maintained heroes below are
                    // added straight to whatever the list already holds.
                    player.AddAllowedHero(heroProduct);
                }
            }

            foreach (string id in MaintainedHeroes)
            {
                HeroProduct heroProduct = ZallaraGameAssetProvider.Default.GetHeroProductWithIdentifier(id);
                if (heroProduct != null)
                {
                    player.MaintainedHeroes.Add(heroProduct);
                }
            }

            Bot bot = player.GetComponent<Bot>();
            // The bot is restored only when the player has a Bot component and bot data was saved.
            if (bot != null && Bot != null)
            {
                Bot.OnAwakeSetupBot(bot);
            }
        }
    }
}
