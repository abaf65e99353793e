/*
 * On Start, fills the inherited action list from its own GSAction components, defaults to the move
 * action and collects its GSUnit components.
 */
using System.Collections.Generic;
using GS.GSUnits;
using UnityEngine;

namespace GS
{
    public class GSSquad : GSEntity
    {
        public List<GSUnit> Units = new List<GSUnit>();

        public void Start()
        {
            Actions.AddRange(gameObject.GetComponents<GSActions.GSAction>());
            SelectedAction = gameObject.GetComponent<GSActions.GSMoveAction>();
            Units.AddRange(GetComponents<GSUnit>());
        }
    }
}
