/*
 * Saves a flow's state as an int under its GameObject name. On load, it casts the value back to
 * FlowState for the first flow with that name and leaves all flows unchanged when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using EventManagement.Flows;
using JetBrains.Annotations;

namespace Serialization.MainComponents
{
    public class FlowSave : IStorable
    {
        [Store, UsedImplicitly]
        public string ObjectIdentifier;

        [Store, UsedImplicitly]
        public int State;

        public FlowSave()
        {
        }

        public FlowSave(Flow flow)
        {
            ObjectIdentifier = flow.gameObject.name;
            State = (int)flow.State;
        }

        public void OnAwakeSetupFlow(IEnumerable<Flow> flows)
        {
            var flow = flows.FirstOrDefault(i => i.gameObject.name == ObjectIdentifier);
            if (flow != null)
            {
                flow.State = (FlowState)State;
            }
        }

        public void OnDeserialized()
        {
        }
    }
}
