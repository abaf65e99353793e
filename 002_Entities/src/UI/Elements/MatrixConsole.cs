/*
 * In-game console that slides open and shut with Shift+BackQuote, sends submitted text to
 * ConsoleManager, shows the result, and keeps a history recalled with the arrow keys. While its
 * input field has focus it blocks game input through InputManager. After an edit ends it unblocks
 * input 0.1 seconds later. The panel counts as open whenever its anchored y is below its own
 * height. It also shows frame time, toggles a scene debug panel and shows or hides a bot debug
 * panel on notification.
 */
using System;
using JetBrains.Annotations;
using Services;
using Services.Debug;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Console;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.Elements
{
    /// <summary>
    /// In game console. Allows to write commands and print output. 
    /// </summary>
    public class MatrixConsole : MonoBehaviour
    {
        public const string EnableBotDebugNotification = "MatrixConsole.EnableBotDebugNotification";
        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private InputField _input;
        [SerializeField] private Text _outputText;
        [SerializeField] private Text _fps;

        [SerializeField] private BotDebug _botDebug;
        [SerializeField] private RectTransform _sceneDebugTransform;
        /// <summary>
        /// Opening moves the panel to this anchored y; closing moves it to its own height.
        /// </summary>
        [SerializeField] private float _openY;
        [SerializeField] private GameObject _effectPrefab;
        
        private int _frameCount;
        private float _dt;
        private float _fpst;
        /// <summary>
        /// Frame rate is averaged over windows just over 0.25 seconds long.
        /// </summary>
        private float _updateRate = 0.25f;
        
        private readonly List<string> _commandHistory = new List<String>();
        private GameObject _effect;
        /// <summary>
        /// Holds the next history index to return. RecallCommand wraps it at either end, and
        /// UnfocusDelayed resets it to the newest entry.
        /// </summary>
        private int _commandRecalIndex;

        void OnEnable() { NotificationCenter.Default.AddObserver(OnEnableDebugPanelNotification, EnableBotDebugNotification); }

        private void OnDisable() { NotificationCenter.Default.RemoveObserver(OnEnableDebugPanelNotification, EnableBotDebugNotification); }

        private void OnDestroy() { NotificationCenter.Default.RemoveObserver(OnEnableDebugPanelNotification, EnableBotDebugNotification); }

        private void OnEnableDebugPanelNotification(Notification notification)
        {
            // A payload that is not a bool counts as false and hides the panel.
            Boolean setEnabled = notification.UserInfo is Boolean && (Boolean) notification.UserInfo;
            if (_botDebug != null) { _botDebug.gameObject.SetActive(setEnabled); }
        }

        [UsedImplicitly]
        public void OnEditEnd()
        {
            // Only a Submit with text runs a command. A command that matches the previous entry is
            // not added to history again.
            if (Input.GetButtonDown("Submit") && !string.IsNullOrEmpty(_input.text))
            {
                _outputText.text = ConsoleManager.Default.ProcessCommand(_input.text);
                if (_input.text != _commandHistory.LastOrDefault()) { _commandHistory.Add(_input.text); }

                _input.text = null;
            }

            // Unfocusing runs after every edit end, submitted or not.
            StartCoroutine(UnfocusDelayed());
        }

        public void LateUpdate()
        {
            if (Input.GetKeyDown(KeyCode.BackQuote) && Input.GetKey(KeyCode.LeftShift)) { ToggleConsole(); }

            if (IsOpen() && !_input.isFocused && Input.GetKeyDown(KeyCode.Return)) { _input.ActivateInputField(); }

            // Input is blocked again every frame while focused, so game hotkeys do not fire while
            // typing.
            if (_input.isFocused && !Utils.InputManager.InputBlocked) { Utils.InputManager.BlockInput(); }

            if (_input.isFocused)
            {
                if (Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow))
                {
                    // With history [a, b, c] and index 2, Up returns c, then b, then a, and then
                    // wraps back to c; Down walks the other way.
                    var recallCommand = RecallCommand(Input.GetKeyUp(KeyCode.UpArrow));
                    if (recallCommand != null) { _input.text = recallCommand; }
                }
            }
        }

        void Update()
        {
            _frameCount++;
            _dt += Time.deltaTime;
            if (_dt > _updateRate)
            {
                // Eighteen frames over 0.3 seconds give 60 fps and 16.7 ms. The 0.05-second
                // remainder carries into the next window.
                _fpst = _frameCount / _dt;
                if (_fps != null && _fps.enabled){ _fps.text = $"{1f/_fpst*1000f:0.0} ms ({_fpst:0.} fps)"; }
                _frameCount = 0;
                _dt -= _updateRate;
            }
        }

        private void ToggleConsole()
        {
            if (!IsOpen())
            {
                _input.ActivateInputField();
                _input.text = null;
                // Sending the panel to _openY moves its y below its height, which makes IsOpen
                // true.
                _rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, _openY);
                if (_effectPrefab != null) { _effect = Instantiate(_effectPrefab); }
            }
            else
            {
                Utils.InputManager.UnblockInput();
                _input.DeactivateInputField();
                _input.text = null;
                _rectTransform.anchoredPosition = new Vector2(
                    _rectTransform.anchoredPosition.x,
                    _rectTransform.rect.height
                );
                if (_effect != null) { Destroy(_effect); }
            }
        }

        private Boolean IsOpen() { return _rectTransform.anchoredPosition.y < _rectTransform.rect.height; }

        private String RecallCommand(Boolean forward)
        {
            if (_commandHistory.Count == 0) { return null; }

            // Stepping past the oldest entry leaves -1, which wraps to the newest; stepping past
            // the newest wraps to the oldest.
            if (_commandRecalIndex < 0) { _commandRecalIndex = _commandHistory.Count - 1; }

            if (_commandRecalIndex >= _commandHistory.Count) { _commandRecalIndex = 0; }

            var command = _commandRecalIndex < _commandHistory.Count ? _commandHistory[_commandRecalIndex] : null;
            _commandRecalIndex += forward ? -1 : 1;
            return command;
        }

        private IEnumerator UnfocusDelayed()
        {
            yield return new WaitForSeconds(0.1f);
            Utils.InputManager.UnblockInput();
            _input.DeactivateInputField();
            _commandRecalIndex = _commandHistory.Count > 0 ? _commandHistory.Count - 1 : 0;
        }
        
        /// <summary>
        /// The debug panel follows the same rule as IsOpen; opening puts it at y -10.
        /// </summary>
        private Boolean IsDebugOpen() { return _sceneDebugTransform.anchoredPosition.y < _sceneDebugTransform.rect.height; }

        public void ToggleDebug()
        {
            _sceneDebugTransform.anchoredPosition = !IsDebugOpen() ? 
                        new Vector2(_sceneDebugTransform.anchoredPosition.x, -10) :
                        new Vector2(_sceneDebugTransform.anchoredPosition.x, _sceneDebugTransform.rect.height);
        }
    }
}
