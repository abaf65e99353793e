/*
 * Global input gate: key and mouse queries return false while input is blocked. Mouse queries also
 * check whether the pointer sits over UI. HasControl recomputes which side owns the pointer on
 * each call and stores the result, so GetControl reports the latest check.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;

namespace Utils {
	public static class InputManager {

		private static bool _inputBlocked = false;
		public static bool InputBlocked { get { return _inputBlocked; } }


		private static InputControlTaken _control;

		public static InputControlTaken GetControl() { return _control; }


        public static void BlockInput() { _inputBlocked = true; }
        public static void UnblockInput() { _inputBlocked = false; }

        public static bool GetKeyUp(KeyCode key) { return (!_inputBlocked) && Input.GetKeyUp(key); }
        public static bool GetKeyDown(KeyCode key) { return (!_inputBlocked) && Input.GetKeyDown(key); }
        public static bool GetKey(KeyCode key) { return (!_inputBlocked) && Input.GetKey(key); }

        public static bool GetKeyAny(KeyCode key) { return (!_inputBlocked) && (Input.GetKey(key)||Input.GetKeyUp(key) || Input.GetKeyDown(key)); }

        /// <summary>
        /// Because of short-circuiting, HasControl, and with it the stored control, runs only when
        /// input is unblocked and the button condition holds.
        /// </summary>
        public static bool GetMouseButtonDown(int button, InputControlTaken control) { return (!_inputBlocked) && Input.GetMouseButtonDown(button) && HasControl(control); }
        public static bool GetMouseButtonUp(int button, InputControlTaken control) { return (!_inputBlocked) && Input.GetMouseButtonUp(button) && HasControl(control); }
        public static bool GetMouseButton(int button, InputControlTaken control) { return (!_inputBlocked) && Input.GetMouseButton(button) && HasControl(control); }

		public static bool HasControl(InputControlTaken control) {
			_control = InputControlTaken.Game;
			if (IsControlOverUi()) _control = InputControlTaken.UI;

			// Any accepts both sides, but the stored control has already been refreshed.
			if (control == InputControlTaken.Any) return true;
			return (control == _control);
		}
        
        private static bool IsControlOverUi() {
            var pointerEventData = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
            var raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerEventData, raycastResults);
			// All is true on an empty list, so no hits means the pointer is not over UI. Only hits
			// on objects without the IgnoreClick tag count as UI.
			bool allIgnore = raycastResults.All(hit => hit.gameObject==null || hit.gameObject.CompareTag("IgnoreClick"));
            return !allIgnore;
        }
    }
}
