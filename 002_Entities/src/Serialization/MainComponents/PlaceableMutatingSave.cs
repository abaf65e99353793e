/*
 * Saves and restores whether a mutating placeable is active, finding it on load by the length of
 * its position vector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Serialization.MainComponents
{
    /// <summary>
    ///     The ObjectIdentifier does not represent instance ids but the magnitude of the placeable's position,
    ///     used as a unique identifier.
    /// </summary>
    public class PlaceableMutatingSave : IStorable
    {
        [UsedImplicitly, Store] public float ObjectIdentifier;
        [UsedImplicitly, Store] public bool Active;

        public PlaceableMutatingSave()
        {
        }

        public PlaceableMutatingSave(PlaceableMutating placeableMutating)
        {
            // Different positions can share a length: (3,4,0) and (0,0,5) both give 5, so both get
            // the same identifier.
            ObjectIdentifier = placeableMutating.transform.position.magnitude;
            Active = placeableMutating.gameObject.activeInHierarchy;
        }

        public void OnAwakeSetupPlaceableMutating(IEnumerable<PlaceableMutating> placeablesMutating)
        {
            PlaceableMutating pm = placeablesMutating
                .FirstOrDefault(i => Math.Abs(i.transform.position.magnitude - ObjectIdentifier) < 0.0001f);
            if (pm != null)
            {
                pm.gameObject.SetActive(Active);
            }
        }
    }
}
