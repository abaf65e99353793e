using System.Collections.Generic;
using GS.GSActions;
using Maps.GS;
using UnityEngine;
using Utils;

namespace GS
{
    /// <summary>
    /// Base of everything that acts in the turn-based prototype. It holds its actions and the one
    /// selected, and a number of turns renewed at the start of its owner's turn. While it is
    /// selected and may act, a right click on a hex performs the selected action there and uses up
    /// one turn.
    /// </summary>
    public class GSEntity : MonoBehaviour
    {
        public List<GSAction> Actions = new List<GSAction>();
        public GSAction SelectedAction;

        [SerializeField] private int _allowedTurns = 1;
        private int _turns;

        public int AllowedTurns => _allowedTurns;

        public int Turns => _turns;

        /// <summary>
        /// Called for the owner's entities when its turn starts.
        /// </summary>
        public void NewTurn()
        {
            SetTurns(_allowedTurns);
        }

        /// <summary>
        /// The previously selected action is cancelled before the new one is selected.
        /// </summary>
        public void SelectAction(GSAction action)
        {
            if (SelectedAction != null && SelectedAction != action)
            {
                SelectedAction.OnCanceled();
            }

            SelectedAction = action;
            if (action != null)
            {
                action.OnSelected();
            }
        }

        /// <summary>
        /// Only during its owner's turn, and while it has turns left.
        /// </summary>
        public bool CanAct()
        {
            if (_turns <= 0)
            {
                return false;
            }

            var loyal = GetComponent<GSLoyal>();
            return loyal == null || GSTurnManager.Default == null || loyal.Player == GSTurnManager.Default.ActivePlayer;
        }

        /// <summary>
        /// Performs the selected action on the hex when it may act and the action accepts the hex.
        /// </summary>
        public bool Perform(GSMap.HexNode hexNode)
        {
            if (SelectedAction == null || hexNode == null || !CanAct() || !SelectedAction.CanSelect() ||
                !SelectedAction.Validate(hexNode))
            {
                return false;
            }

            SelectedAction.OnPerform(hexNode);
            SetTurns(_turns - 1);
            return true;
        }

        public void Update()
        {
            var selectable = GetComponent<GSSelectable>();
            if (selectable == null || !selectable.IsSelected() || SelectedAction == null)
            {
                return;
            }

            if (!InputManager.GetMouseButtonUp(1, InputControlTaken.Any) || Camera.main == null || HexMap.Default == null)
            {
                return;
            }

            var position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            Perform(HexMap.Default.GetNode(position));
        }

        /// <summary>
        /// Tells the components of this object (such as GSTurnBar) that the turns changed.
        /// </summary>
        private void SetTurns(int turns)
        {
            _turns = Mathf.Clamp(turns, 0, _allowedTurns);
            SendMessage("TurnsChanged", SendMessageOptions.DontRequireReceiver);
        }
    }
}
