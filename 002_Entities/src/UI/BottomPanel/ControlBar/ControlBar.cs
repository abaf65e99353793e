/*
 * Toggles a console input field with Return, blocking game input while the field is open, and
 * closes it with Escape. ProcessCommand hands the field's text to the console manager, but only
 * when Submit is pressed in that frame.
 */
using Console;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.BottomPanel.ControlBar
{
    public class ControlBar : MonoBehaviour
    {
        [SerializeField]
        private InputField _input;

        public void ProcessCommand()
        {
            // The Submit check means the command only runs for a Submit press that frame, not when
            // the field stops being edited for some other reason.
            if (Input.GetButtonDown("Submit"))
            {
                ConsoleManager.Default.ProcessCommand(_input.text);
            }
        }

        public void Update()
        {
            // Escape is handled first and returns early, so a Return released in the same frame
            // cannot reopen the field.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Utils.InputManager.UnblockInput();
                _input.DeactivateInputField();
                return;
            }

            if (!Utils.InputManager.InputBlocked && Input.GetKeyUp(KeyCode.Return))
            {
                Utils.InputManager.BlockInput();
                _input.ActivateInputField();
            }
            else if (Utils.InputManager.InputBlocked && Input.GetKeyUp(KeyCode.Return))
            {
                Utils.InputManager.UnblockInput();
                _input.DeactivateInputField();
            }
        }
    }
}
