/*
 * Reports how much population an entity supplies, which is simply the Population field returned
 * unchanged.
 */
using Entities.Buildings;
using UnityEngine;

namespace Entities.Components {
    public class PopulationProvider : EntityComponent, IPopulationProvider {
        public int Population;

        public static PopulationProvider AddTo(Entity entity) {
            PopulationProvider populationProvider = entity.gameObject.AddComponent<PopulationProvider>();
            return populationProvider;
        }

        public int GetProvidedPopulation() {
            return Population;
        }
    }
}
