/*
 * Lets this entity carry another entity, which stays hidden while mounted and is restored on
 * dismount. MountEntity switches the animation to the Mounted state, drops the mounted entity from
 * selection and shortcut groups, deactivates it, refreshes the MountModifier, and notifies ability
 * groups and other components. DismountEntity reverses this and places the mounted entity at this
 * object's position. Start mounts an entity that was set beforehand, and Died reactivates a
 * mounted entity only to kill it.
 */
using Abilities;
using Animations;
using Control;
using JetBrains.Annotations;
using Modifiers;
using Services;
using UnityEngine;

namespace Entities.Components
{
    public class Mount : MonoBehaviour
    {
        public Entity Mounted;
        public bool IsMounted => Mounted != null;

        public void Start ()
        {
            if (IsMounted)
            {
                MountEntity(Mounted);
            }
            else
            {
                gameObject.SendMessage("Dismounted", SendMessageOptions.DontRequireReceiver);
            }
        }

        public void MountEntity(Entity entity)
        {
            GetComponent<Animated>().SetState("Mounted", "Idle");
            Mounted = entity;
            entity.Mount = true;
            var selectable = Mounted.GetComponent<Selectable>();
            if (SelectionManager.Default != null && selectable != null)
            {
                if (selectable.IsSelected())
                {
                    SelectionManager.Default.DeselectSingle(selectable);
                }
                SelectionManager.Default.RemoveFromShortcutGroups(selectable);                
            }
            Mounted.gameObject.SetActive(false);
            // The old MountModifier is only queued for removal, and AddModifier skips queued
            // entries, so this adds a fresh entry instead of renewing the old one.
            GetComponent<Modifiable>().RemoveModifier<MountModifier>();
            GetComponent<Modifiable>().AddModifier<MountModifier>();
            NotificationCenter.Default.PostNotification(AbilityGroupManager.UpdateAbilitiesNotification, null, new AbilityGroupManager.UpdateAbilitiesParameters(GetComponent<Entity>()));
            gameObject.SendMessage("Mounted", entity, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Converting to Vector2 drops the z coordinate of this object's position.
        /// </summary>
        public Vector2 PositionToDismount()
        {
            return transform.position;
        }

        public void DismountEntity()
        {
            GetComponent<Animated>().SetState("Default", "Idle");
            GetComponent<Modifiable>().RemoveModifier<MountModifier>();
            Mounted.gameObject.SetActive(true);
            Mounted.Mount = false;
            Mounted.GetComponent<Movable>().Position = PositionToDismount();
            Mounted = null;
            NotificationCenter.Default.PostNotification(AbilityGroupManager.UpdateAbilitiesNotification, null, new AbilityGroupManager.UpdateAbilitiesParameters(GetComponent<Entity>()));
            gameObject.SendMessage("Dismounted", SendMessageOptions.DontRequireReceiver);
        }

        [UsedImplicitly]
        public void Died()
        {
            if (Mounted != null)
            {
                Mounted.gameObject.SetActive(true);
                // The mounted entity is reactivated and moved to a fixed position before Die is
                // called on it.
                Mounted.GetComponent<Movable>().Position = new Vector2(-50, -50);
                Mounted.Die();
            }
        }
    }
}
