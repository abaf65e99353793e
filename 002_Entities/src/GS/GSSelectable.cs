/*
 * Tracks whether an entity is selected and classifies it for the selection manager. The type is
 * worked out in Start and again whenever a player registers. Anything without a Loyal component is
 * Other, as is everything when no active player can be found; a Loyal owned by the active player
 * is LoyalUnit. Select and Deselect flip the flag and broadcast a Selected or Deselected message
 * to the object's other components, without error if none of them listens.
 */
using Entities.Components;
using JetBrains.Annotations;
using Services;
using UnityEngine;

namespace GS
{
    public class GSSelectable : MonoBehaviour
    {
        private SelectableType SelectableType { get; set; }
        private bool _selected;

        public void Start()
        {
            DecideSelectableType();
        }

        private void OnDestroy()
        {
        }

        [UsedImplicitly]
        public void RegisterPlayer(Player player)
        {
            DecideSelectableType();
        }

        [UsedImplicitly]
        public void DeregisterPlayer(Player player)
        {
        }

        private void DecideSelectableType()
        {
            SelectableType = SelectableType.Other;

            var component = GetComponent<Loyal>();
            if (component == null)
            {
                return;
            }

            if (PlayerManager.Default == null || PlayerManager.Default.GetActive() == null)
            {
                SelectableType = SelectableType.Other;
                return;
            }

            // A Loyal owned by anyone else keeps the Other value set at the top of the method.
            if (PlayerManager.Default.GetActive().IsOwned(component))
            {
                SelectableType = SelectableType.LoyalUnit;
                return;
            }
        }

        SelectablePresentation GetPresentation()
        {
            return SelectablePresentation.Neutral;
        }

        public bool IsSelected()
        {
            return _selected;
        }

        public SelectableType GetSelectableType()
        {
            return SelectableType;
        }

        [UsedImplicitly]
        public void Died()
        {
        }

        public void Select()
        {
            _selected = true;
            gameObject.SendMessage("Selected", SendMessageOptions.DontRequireReceiver);
        }

        public void Deselect()
        {
            _selected = false;
            gameObject.SendMessage("Deselected", SendMessageOptions.DontRequireReceiver);
        }
    }
}
