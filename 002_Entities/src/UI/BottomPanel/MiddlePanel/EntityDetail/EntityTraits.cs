/*
 * Lists the traits whose bits are set in the selected entity's TraitMask, one text cell per trait,
 * using a pool of ten cells built in Awake. Refresh runs on SetEntity and whenever an
 * Entity.TraitChanged notification comes from the tracked entity.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Entity = Entities.Entity;

using Notification = Services.Notification;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{

    public class EntityTraits : MonoBehaviour
    {
        private Entity _entity;

        public Entity Entity => _entity;

        private readonly List<EntityTraitCell> _traitCells = new List<EntityTraitCell>();

        public GameObject _traitCellPrefab;

        private void Awake()
        {
            _traitCells.Clear();

            // Ten cells are built, hidden until Refresh assigns a trait to them.
            for (int i = 0; i < 10; i++)
            {
                GameObject instance = Instantiate(_traitCellPrefab, transform, true);
                instance.transform.localScale = new Vector3(1, 1, 1);

                EntityTraitCell traitCell = instance.GetComponent<EntityTraitCell>();
                _traitCells.Add(traitCell);

                instance.SetActive(false);
            }

            Services.NotificationCenter.Default.AddObserver(EntityTraitChanged, "Entity.TraitChanged");
        }

        public void EntityTraitChanged(Notification notification)
        {
            // Notifications from other entities are ignored by comparing references.
            if ((Entity) notification.Sender == _entity)
            {
                Refresh();
            }
        }

        public void SetEntity(Entity entity)
        {
            _entity = entity;
            Refresh();
        }

        private void Refresh()
        {
            foreach (EntityTraitCell cell in _traitCells)
            {
                cell.gameObject.SetActive(false);
            }

            if (_entity == null)
            {
                return;
            }

            int index = 0;
            // Bit i of TraitMask stands for the trait with value i, tested over as many bits as
            // the enum has names, e.g. mask 0b101 puts trait 0 in cell 0 and trait 2 in cell 1.
            for (int i = 0; i < Enum.GetNames(typeof(Entities.EntityTrait)).Length; i++)
            {
                if ((_entity.TraitMask & (1 << i)) != 0)
                {
                    _traitCells[index].SetTrait((Entities.EntityTrait) i);
                    _traitCells[index].gameObject.SetActive(true);
                    index++;
                }
            }
        }

        public void OnDestroy()
        {
            // Removes the EntityTraitChanged handler registered in Awake.
            Services.NotificationCenter.Default.RemoveObserver(EntityTraitChanged, null);
        }
    }

}
