/*
 * Shows a label and a description; SetText overwrites both Text components together.
 */
namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TextDetail : MonoBehaviour
    {
        [SerializeField]
        private Text _label;

        [SerializeField]
        private Text _description;

        public void SetText(string label, string description)
        {
            this._label.text = label;
            this._description.text = description;
        }
    }
}
