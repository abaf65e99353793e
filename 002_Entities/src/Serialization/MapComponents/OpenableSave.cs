/*
 * Saves whether an openable object is open, keyed by the magnitude of its position. On load it
 * opens or closes the first openable whose magnitude is within 0.0001 of that key, and changes
 * nothing when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Objects;

namespace Serialization.MapComponents
{
    public class OpenableSave : IStorable
    {
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public float ObjectIdentifier;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public bool Opened;

        public OpenableSave() { }

        public OpenableSave(Openable openable)
        {
            ObjectIdentifier = openable.transform.position.magnitude;
            Opened = openable.Opened;
        }

        public void OnAwakeSetupOpenable(IEnumerable<Openable> openables)
        {
            Openable openable = openables.FirstOrDefault(i => Math.Abs(i.transform.position.magnitude - ObjectIdentifier) < 0.0001f);
            if (openable != null)
            {
                openable.SetOpen(Opened);
            }
        }
    }
}
