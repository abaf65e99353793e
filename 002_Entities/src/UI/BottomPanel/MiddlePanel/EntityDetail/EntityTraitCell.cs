/*
 * Shows one entity trait as its enum name in the Text on the same GameObject; the hover handlers
 * do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
    public class EntityTraitCell : MonoBehaviour
    {
        private Entities.EntityTrait Trait;

        public void SetTrait(Entities.EntityTrait entityTrait)
        {
            Trait = entityTrait;
            GetComponent<Text>().text = Trait.ToString();
        }

        public void OnHoverEnterEvent()
        {
        }

        public void OnHoverExitEvent()
        {
        }
    }
}
