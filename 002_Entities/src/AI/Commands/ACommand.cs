/*
 * Base command sharing a workflow's commanded object, with that workflow set as its parent.
 */
using AI.Control;
using Maps;

namespace AI.Commands
{
    public abstract class ACommand : Workflow
    {
        protected ACommand(Workflow workflow) : base(workflow.GetCommanded())
        {
            SetParent(workflow);
        }
    }
}
