/*
 * Plain holder for the action list, default action and current selection.
 */
using System.Collections.Generic;

namespace GS.GSActions
{
    public class GSActionManager
    {
        public List<GSAction> Actions;
        public GSAction DefaultAction;
        public GSAction SelectedAction;
    }
}
