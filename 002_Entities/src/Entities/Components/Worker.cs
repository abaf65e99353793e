/*
 * Marks an entity as a worker and keeps a reference to its Commanded component.
 */
using Entities.Components.Control;
using UnityEngine;

namespace Entities.Components
{
    public class Worker: EntityComponent
    {
        /* serialization */
        [SerializeField] private Commanded _commanded;

        public Commanded Commanded {
            get { return _commanded; }
        }

        public static Worker AddTo(Entity entity)
        {
            Worker worker = entity.gameObject.AddComponent<Worker>();
            // The reference is captured once, so Commanded must already be on the entity when
            // AddTo runs.
            worker._commanded = entity.GetComponent<Commanded>();
            return worker;
        }
    }
}
