/*
 * Exposes a plain Population number through IPopulationProvider. AddTo attaches a new instance to
 * an entity's game object with Population left at zero.
 */
using Entities.Buildings;
using UnityEngine;

namespace GS
{
    public class GSPopulationProvider : MonoBehaviour, IPopulationProvider
    {
        public int Population;

        public static GSPopulationProvider AddTo(GSEntity entity)
        {
            var component = entity.gameObject.AddComponent<GSPopulationProvider>();
        
            return component;
        }

        public int GetProvidedPopulation()
        {
            return Population;
        }
    }

    
}
