/*
 * Saves an interactive object's CanInteract and Interacted flags, keyed by the magnitude of its
 * position, which is its distance from the origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Placeables.Components;

namespace Serialization.MapComponents
{
    public class InteractiveSave : IStorable
    {
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public float ObjectIdentifier;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public bool CanInteract;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public bool Interacted;

        public InteractiveSave() { }

        public InteractiveSave(Interactive interactive)
        {
            // The key is only a distance, so objects at (3,4) and (5,0) both produce 5; on load,
            // the first of them that is found receives the saved state.
            ObjectIdentifier = interactive.transform.position.magnitude;
            Interacted = interactive.Interacted;
            CanInteract = interactive.CanInteract;
        }

        public void OnAwakeSetupInteractive(IEnumerable<Interactive> interactives)
        {
            // Any interactive within 0.0001 of the saved distance matches; when none does, nothing
            // changes.
            Interactive interactive = interactives.FirstOrDefault(i => Math.Abs(i.transform.position.magnitude - ObjectIdentifier) < 0.0001f);
            if (interactive != null)
            {
                interactive.CanInteract = CanInteract;
                interactive.SetInteracted(Interacted);
            }
        }

        public void OnDeserialized() { }
    }
}
