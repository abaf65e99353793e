/*
 * Holds one pending yes/no prompt. SetConfirmation stores the message and two callbacks and
 * re-enables every child button. The click handlers then run the stored callback, and a null
 * callback makes that click do nothing.
 */
namespace UI.InGame
{
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ConfirmationPanel : MonoBehaviour
{
    [SerializeField] Text _confirmationText;

    UnityAction _cancelAction;
    UnityAction _confirmAction;

    public void SetConfirmation(string text, UnityAction cancelAction, UnityAction confirmAction)
    {
        _confirmationText.text = text;
        _cancelAction = cancelAction;
        _confirmAction = confirmAction;

        foreach (var button in GetComponentsInChildren<Button>())
        {
            button.interactable = true;
        }
    }

    [UsedImplicitly]
    public void OnCancelClick()
    {
        if (_cancelAction != null) _cancelAction();
    }

    [UsedImplicitly]
    public void OnConfirmClick()
    {
        if (_confirmAction != null)
        {
            // Buttons are disabled before the confirm callback runs, so a second click cannot fire
            // it again until SetConfirmation is called.
            foreach (var button in GetComponentsInChildren<Button>())
            {
                button.interactable = false;
            }

            _confirmAction();
        }
    }
}
}
