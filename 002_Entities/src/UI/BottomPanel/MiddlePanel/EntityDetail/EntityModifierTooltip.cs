/*
 * Tooltip with a title and a description, shown by activating its GameObject and hidden by
 * deactivating it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
    public class EntityModifierTooltip : MonoBehaviour
    {
        [SerializeField]
        private Text _title;

        [SerializeField]
        private Text _description;

        public void ShowDescription(string title, string description)
        {
            // Re-enabled first so an earlier empty title does not leave the title hidden; an empty
            // title hides the title text while the description still shows.
            _title.enabled = true;

            if (title == string.Empty)
            {
                _title.enabled = false;
            }

            _title.text = title;
            _description.text = description;
            gameObject.SetActive(true);
        }

        public void HideDescription()
        {
            gameObject.SetActive(false);
        }
    }
}
