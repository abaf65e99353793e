/*
 * Gives a building one produce-hero ability per hero its player may train, and keeps the player's
 * list of queued heroes in step with the production queue. Registering a player rebuilds the
 * abilities. Enqueueing a hero task adds its product to ProducedHeroes, and cancelling or
 * completing the task removes it. Each of these then posts UpdateAbilitiesNotification when the
 * owner is the active player.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Abilities;
using Abilities.Response;
using Configuration.Product;
using Entities.Components;
using Entities.Components.Control;
using Services;
using UnityEngine;

namespace Entities.Buildings.Order {
    public class HeroProduction : Building {
        [UsedImplicitly]
        public void RegisterPlayer(Player player) {
            ReloadProduceAbilities(player);
        }

        public void ReloadProduceAbilities(Player player) {
            Commanded commanded = GetComponent<Commanded>();
            AbilityCollector abilityCollector = GetComponent<AbilityCollector>();

            // Old produce-hero entries are removed first so that repeated reloads do not stack
            // duplicates; other abilities stay.
            commanded.GetAbilities().RemoveAll(am => am.GetAbility() is SerializableAbility &&
                                                     ((SerializableAbility) am.GetAbility()).IsExecutor<ProduceHeroAbility>());

            for (int i = 0; i < player.AllowdHeroes.Count; i++) {
                KeyCode shortcut = KeyCode.None;

                // The first four heroes get Q, W, E and R; a fifth or later hero has no shortcut.
                switch (i) {
                    case 0: shortcut = KeyCode.Q; break;
                    case 1: shortcut = KeyCode.W; break;
                    case 2: shortcut = KeyCode.E; break;
                    case 3: shortcut = KeyCode.R; break;
                }

                commanded.AddAbilityMeta(new AbilityMeta(SerializableAbility.Create<ProduceHeroAbility>(player.AllowdHeroes[i])) {
                        Position = i,
                        Shortcut = shortcut,
                        Owner = abilityCollector,
                        Display = DisplayGroup.Default
                    });
            }
        }


        [UsedImplicitly]
        public void OnEnqueuedProductionTask(ProductionTask productionTask) {
            // Non-hero tasks are ignored, so other products never enter ProducedHeroes.
            if (productionTask == null || !(productionTask.Product is HeroProduct)) {
                return;
            }

            // Requires a Loyal component. A null player skips both the list change and the
            // refresh.
            Player player = GetComponent<Loyal>().Player;

            if (player != null) {
                player.ProducedHeroes.Add((HeroProduct) productionTask.Product);
            }

            NotifyProductionChanged(productionTask);
        }

        [UsedImplicitly]
        public override void OnCancelledProductionTask(ProductionTask productionTask) {
            ProductionTaskEnded(productionTask);
        }

        [UsedImplicitly]
        public void OnCompletedProductionTask(ProductionTask productionTask) {
            ProductionTaskEnded(productionTask);
        }


        private void ProductionTaskEnded(ProductionTask productionTask) {
            if (productionTask == null || !(productionTask.Product is HeroProduct)) {
                return;
            }

            Player player = GetComponent<Loyal>().Player;

            if (player != null) {
                // Mirrors the add in OnEnqueuedProductionTask, so each enqueue is balanced by one
                // cancel or one completion.
                player.ProducedHeroes.Remove((HeroProduct) productionTask.Product);
            }

            NotifyProductionChanged(productionTask);
        }

        private void NotifyProductionChanged(ProductionTask productionTask) {
            // Posts only for heroes owned by the active player, passing this building as the
            // source.
            if (productionTask.Product is HeroProduct) {
                Player player = GetComponent<Loyal>().Player;
                if (player != null && player.Active) {
                    NotificationCenter.Default.PostNotification(AbilityGroupManager.UpdateAbilitiesNotification, null, new AbilityGroupManager.UpdateAbilitiesParameters(this));
                }
            }
        }
    }
}
