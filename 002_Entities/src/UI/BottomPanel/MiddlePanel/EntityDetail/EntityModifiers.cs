/*
 * Shows up to ten of the selected entity's expiring modifiers as icon cells taken from a pool
 * built in Awake. SetEntity stores the entity's Modifiable component. Refresh hides every cell and
 * then fills cells from the front with the modifiers that have both a config and an icon config. A
 * Modifiable.ChangedNotification sent by the tracked Modifiable triggers a new Refresh. The
 * handler is unregistered in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;

using Entities.Components;

using Services;

using UnityEngine;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
    public class EntityModifiers : MonoBehaviour
    {
        private Modifiable _modifiable;

        public Modifiable Modifiable => _modifiable;

        private readonly List<EntityModifierCell> _modifierCells = new List<EntityModifierCell>();

        public EntityModifierTooltip Tooltip;
        /// <summary>
        /// Prefab cloned ten times in Awake; it must carry an EntityModifierCell component.
        /// </summary>
        public GameObject _modiferCellPrefab;

        private void Awake()
        {
            _modifierCells.Clear();

            for (int i = 0; i < 10; i++)
            {
                // Instantiating with worldPositionStays true can leave the clone scaled against
                // its parent, so its local scale is reset to 1 on the next line.
                GameObject instance = Instantiate(_modiferCellPrefab, transform, true);
                instance.transform.localScale = new Vector3(1, 1, 1);

                EntityModifierCell modifierCell = instance.GetComponent<EntityModifierCell>();
                _modifierCells.Add(modifierCell);
                // All cells report hover to the same tooltip.
                modifierCell.Tooltip = Tooltip;

                instance.SetActive(false);
            }

            NotificationCenter.Default.AddObserver(ModifiableChanged, "Modifiable.ChangedNotification");
        }

        public void ModifiableChanged(Notification notification)
        {
            // Notifications from other Modifiable components are ignored by comparing references.
            if ((Modifiable) notification.Sender == _modifiable)
            {
                Refresh();
            }
        }

        public void SetEntity(Entities.Entity entity)
        {
            if (entity == null)
            {
                _modifiable = null;
                Refresh();
                return;
            }

            if (entity.GetComponent<Modifiable>() == null)
            {
                return;
            }
           
            _modifiable = entity.GetComponent<Modifiable>();
            Refresh();
        }

        private void Refresh()
        {
            foreach (EntityModifierCell cell in _modifierCells)
            {
                cell.gameObject.SetActive(false);
            }

            if (_modifiable == null)
            {
                return;
            }

            Modifiable modifiable = _modifiable.GetComponent<Modifiable>();

            foreach (ExpiringModifier modifier in modifiable.GetExpiringModifiers())
            {
                Debug.Log(ZallaraGameAssetProvider.Default.GetModifierConfigWithIdentifier(modifier.Identifier));
            }

            // Modifiers without a config or without an icon config are skipped and take no cell,
            // e.g. [A without icon, B, C] fills cell 0 with B and cell 1 with C.
            List<ExpiringModifier> expiringModifiers = modifiable.GetExpiringModifiers()
                                                                 .Where(modifier => ZallaraGameAssetProvider.Default.GetModifierConfigWithIdentifier(modifier.Identifier) != null &&
                                                                                    ZallaraGameAssetProvider.Default.GetModifierConfigWithIdentifier(modifier.Identifier).IconConfig != null)
                                                                 .ToList();

            for (int i = 0; i < expiringModifiers.Count; i++)
            {
                // The pool holds ten cells, so with twelve eligible modifiers only the first ten
                // are shown.
                if (i == 10)
                {
                    break;
                }

                _modifierCells[i].SetModifier(expiringModifiers[i]);
                _modifierCells[i].gameObject.SetActive(true);
            }
        }

        public void OnDestroy()
        {
            // Removes the ModifiableChanged handler registered in Awake.
            NotificationCenter.Default.RemoveObserver(ModifiableChanged, null);
        }
    }
}
