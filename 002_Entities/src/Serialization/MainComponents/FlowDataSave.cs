/*
 * Persists which units a flow-data object refers to, keyed by its GameObject name. One constructor
 * handles single-unit data and the other handles unit collections; both store only non-empty unit
 * identifiers in Entities. On load, the matching flow-data object is found by name, and its
 * references are rebuilt from the entities whose Uid is among the stored identifiers.
 */
using System.Collections.Generic;
using System.Linq;
using EventManagement.Data;
using JetBrains.Annotations;
using Entities;
using Entities.Units;

namespace Serialization.MainComponents
{
    public class FlowDataSave : IStorable
    {
        [Store, UsedImplicitly] public string Identifier;

        [Store, UsedImplicitly] public List<string> Entities = new List<string>();

        public FlowDataSave()
        {
        }

        public FlowDataSave(UnitFlowData unitFlowData)
        {
            Identifier = unitFlowData.gameObject.name;

            if (!string.IsNullOrEmpty(unitFlowData.UnitIdentifier))
                Entities.Add(unitFlowData.UnitIdentifier);
        }

        public FlowDataSave(UnitCollectionFlowData unitCollectionFlowData)
        {
            Identifier = unitCollectionFlowData.gameObject.name;
            Entities.AddRange(unitCollectionFlowData.UnitIdentifiers.Where(i => !string.IsNullOrEmpty(i)));
        }

        public void OnAwakeSetupUnitFlowData(IEnumerable<UnitFlowData> unitFlowDataList, IEnumerable<Entities.Entity> entities)
        {
            // Single-unit data uses only the first stored identifier; when there is none, the flow
            // data is left untouched.
            var entityId = Entities.FirstOrDefault(e => e != null);
            if (string.IsNullOrEmpty(entityId)) return;

            var foundFlowData = unitFlowDataList.FirstOrDefault(i => i.gameObject.name == Identifier);
            if (foundFlowData != null)
            {
                // The entity is passed as null when no Uid matches or when the match is not a
                // Unit.
                foundFlowData.SetUnit(entities.FirstOrDefault(e => e.Uid == entityId) as Unit);
            }
        }

        public void OnAwakeSetupUnitFlowDataCollection(IEnumerable<UnitCollectionFlowData> unitCollectionFlowDataList, IEnumerable<Entity> entities)
        {
            var foundFlowData = unitCollectionFlowDataList.FirstOrDefault(i => i.gameObject.name == Identifier);

            if (foundFlowData == null) return;

            // Entities follow the order of the supplied sequence, not the saved order, and any
            // match that is not a Unit is passed on as null.
            foundFlowData.SetUnits(entities.Where(e => Entities.Contains(e.Uid)).Select(e => e as Unit));
        }
    }
}
