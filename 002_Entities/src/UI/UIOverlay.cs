/*
 * Runs the in-game HUD: menus, the cut-scene panel, the idle-worker button, the timer bar,
 * tooltips, screen fades and bubbles anchored to units. Callers reach it through the static
 * Default, which Awake sets. Awake also subscribes to the game-over and idle-worker-count
 * notifications, and OnDestroy removes them. SetGameToPaused couples pausing with input blocking,
 * and the menu methods drive it from menu visibility. Dialog methods spawn bubbles under the top
 * panel container and start coroutines that wait for the clip length plus extra time, then destroy
 * the bubble and invoke the callback; CancelTalkingDialogs stops such a coroutine and cleans up.
 */
using System.Collections;
using System.Linq;
using Assemblies.Common.Enums;
using Configuration;
using Control;
using Entities;
using Entities.Components;
using Entities.Units;
using JetBrains.Annotations;
using Level.Objectives;
using MapEditor.Context;
using Services;
using UI.BottomPanel.ActionsPanel;
using UI.BottomPanel.MiddlePanel;
using UI.BottomPanel.ResourceBar;
using UI.BottomPanel.UtilityBar;
using UI.Elements;
using UI.InGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;
using Selectable = Entities.Components.Selectable;

namespace UI
{
    public class UIOverlay : MonoBehaviour
    {
        /// <summary>
        /// Invoked once at the end of a dialog's wait coroutine, after its bubble has been
        /// destroyed; it is never invoked when that coroutine is stopped.
        /// </summary>
        public delegate void CutSceneDialogFinishedCallBack();

        [SerializeField] private Canvas _uiCanvas;
        [SerializeField] private ColorConfig _colorConfig;
        [SerializeField] private GameObject _bottomPanel;
        [SerializeField] [FormerlySerializedAs("_iddleWorkerButton")] private Image _idleWorkerButton;
        [SerializeField] [FormerlySerializedAs("_iddleWorkerCounText")] private Text _idleWorkerCounText;
        [SerializeField] [FormerlySerializedAs("_iddleWorkerIcon")] private IconConfigCollection _idleWorkerIcon;
        [SerializeField] private UtilityBar _utilityBar;
        [SerializeField] private ActionTooltip _actionTooltip;
        [SerializeField] private RectTransform _bottomPanelRectTransform;
        [SerializeField] private GameObject _topPanelContainer;
        [SerializeField] private GameObject _menuButton;
        [SerializeField] private GameObject _blackOverlay;
        [SerializeField] private CutScenePanel _cutScenePanel;
        [SerializeField] private MessagesPanel _messagesPanel;
        [SerializeField] private GameOverMenu _gameOverMenu;
        [SerializeField] private InGameMenu _inGameMenu;
        [SerializeField] private ObjectivesMenu _objectivesMenu;
        [SerializeField] private InGameSettingsMenu _settingsMenu;
        [SerializeField] private ConfirmationPanel _confirmationPanel;
        [SerializeField] private SkirmishOverMenu _skirmishOverMenu;
        [SerializeField] private SaveGameMenu _saveGameMenu;
        [SerializeField] private LoadGameMenu _loadGameMenu;
        [SerializeField] private GameObject _unitBubblePrefab;
        [SerializeField] private GameObject _unitIconBubblePrefab;
        [SerializeField] private GameObject _worldFlashTextPrefab;

        private static UIOverlay _default;

        /// <summary>
        /// Finds the instance lazily when the cache is null; Unity's overloaded null check also
        /// treats a destroyed instance as null, so a later lookup searches the scene again.
        /// </summary>
        public static UIOverlay Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<UIOverlay>();
                }

                return _default;
            }
        }

        public void Awake()
        {
            // Assigned directly, so the most recently awakened overlay replaces any cached one.
            _default = this;

            _uiCanvas.enabled = true;
            // Clones the material so the texture and color set in Start affect only this button
            // and not the shared material asset.
            _idleWorkerButton.material = new Material(_idleWorkerButton.material);

            // Notification names are plain strings and must match the posting side exactly.
            NotificationCenter.Default.AddObserver(OnGameOverNotification, "ObjectiveManager.GameOverNotification");
            NotificationCenter.Default.AddObserver(OnIdleWorkerCountChanged,
                "PeasantManager.IdlePeasantCountChangedNotification");

            // In a test run from the map editor, the menu button shows "X" and ToggleInGameMenu
            // returns to the editor scene.
            if (CustomMapContext.Default != null && CustomMapContext.Default.IsTest)
            {
                _menuButton.GetComponentInChildren<Text>().text = "X";
            }
        }

        private void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnGameOverNotification);
            NotificationCenter.Default.RemoveObserver(OnIdleWorkerCountChanged);

            // Time.timeScale is global, so this restores game speed and unblocks input in case the
            // overlay is destroyed while paused.
            SetGameToPaused(false);
        }

        /// <summary>
        /// Runs after every Awake; tints the idle-worker button with the active player's race icon
        /// and army color, and does nothing when there is no active player. The shader property
        /// names must exist on the button's material.
        /// </summary>
        private void Start()
        {
            var player = PlayerManager.Default.GetActive();

            if (player != null)
            {
                var icon = _idleWorkerIcon.GetIcon(player.Race);

                if (icon != null)
                {
                    _idleWorkerButton.sprite = icon.Sprite;
                    _idleWorkerButton.material.SetTexture("_MainTexture", icon.Sprite.texture);
                }

                _idleWorkerButton.material.SetColor("_Color", GetPlayerColor(player));
            }
        }

        public void Update()
        {
            // GetKeyUp fires once, on release, so holding F8 doesn't cycle through workers every
            // frame.
            if (InputManager.GetKeyUp(KeyCode.F8)) SelectIdleWorker();
        }

        public Color GetPlayerColor(Player player)
        {
            // Magenta marks a missing player instead of throwing on a null lookup.
            return player == null ? Color.magenta : _colorConfig.GetArmyColorNamed(player.Color);
        }

        /// <summary>
        /// Closes every submenu first, so opening the menu always starts from the top-level in-game
        /// menu. After game over, it shows the matching over-menu and never toggles it off.
        /// </summary>
        public void ToggleInGameMenu()
        {
            if (CustomMapContext.Default != null && CustomMapContext.Default.IsTest)
            {
                SceneService.Default.LoadScene(this, "MapEditor", null);
                return;
            }

            _objectivesMenu.gameObject.SetActive(false);
            _settingsMenu.gameObject.SetActive(false);
            _saveGameMenu.gameObject.SetActive(false);
            _loadGameMenu.gameObject.SetActive(false);
            _confirmationPanel.gameObject.SetActive(false);
            _gameOverMenu.gameObject.SetActive(false);
            _skirmishOverMenu.gameObject.SetActive(false);

            if (ObjectiveManager.Default.IsGameOver)
            {
                if (ObjectiveManager.Default.IsSkirmish)
                {
                    _skirmishOverMenu.gameObject.SetActive(true);
                }
                else
                {
                    _gameOverMenu.gameObject.SetActive(true);
                }
            }
            else
            {
                // This toggle reads activeInHierarchy, so a menu with an inactive parent counts as
                // closed and will be activated.
                _inGameMenu.gameObject.SetActive(!_inGameMenu.gameObject.activeInHierarchy);
            }

            // Pause is recomputed from what is visible instead of flipped. For example, closing
            // the open menu leaves IsInGameMenuActive false, so the game resumes.
            SetGameToPaused(IsInGameMenuActive());
        }

        /// <summary>
        /// Hiding the interface also turns off health bars through the settings. Both listeners are
        /// then told to refresh, and the selector receives the new visibility as user info.
        /// </summary>
        public void SetUserInterfaceHidden(bool hidden)
        {
            _uiCanvas.enabled = !hidden;
            SettingsManager.Default.ShowHealthbars = _uiCanvas.enabled;

            NotificationCenter.Default.PostNotification("BarableBase.RefreshBarVisibilityNotification");
            NotificationCenter.Default.PostNotification("Selector.RefreshBarVisibilityNotification", this, _uiCanvas.enabled);
        }

        public bool IsUserInterfaceHidden()
        {
            return !_uiCanvas.enabled;
        }

        /// <summary>
        /// True while any of the eight overlay menus is visible; the cut-scene panel and the
        /// messages panel don't count.
        /// </summary>
        public bool IsInGameMenuActive()
        {
            return _inGameMenu.gameObject.activeInHierarchy || _objectivesMenu.gameObject.activeInHierarchy ||
                   _settingsMenu.gameObject.activeInHierarchy || _saveGameMenu.gameObject.activeInHierarchy ||
                   _loadGameMenu.gameObject.activeInHierarchy || _gameOverMenu.gameObject.activeInHierarchy ||
                   _skirmishOverMenu.gameObject.activeInHierarchy || _confirmationPanel.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// These Show methods only activate and reload their menus; they never change the pause
        /// state.
        /// </summary>
        public void ShowObjectivesMenu()
        {
            _objectivesMenu.gameObject.SetActive(true);
            _objectivesMenu.ReloadData();
        }

        public void ShowSettingsMenu()
        {
            _settingsMenu.gameObject.SetActive(true);
        }

        public void ShowSaveGameMenu()
        {
            _saveGameMenu.gameObject.SetActive(true);
            _saveGameMenu.ReloadData();
        }

        public void QuickSave()
        {
            _saveGameMenu.QuickSave();

            // Uses Unity rich-text markup to color the message green.
            FlashMessage("<color=#00FF00>Your game was saved!</color>");
        }

        public void ShowLoadGameMenu()
        {
            _loadGameMenu.gameObject.SetActive(true);
            _loadGameMenu.ReloadData();
        }

        public void QuickLoad()
        {
            _loadGameMenu.QuickLoad();
        }

        /// <summary>
        /// Pauses before showing the panel. ToggleInGameMenu is handed over with the action; when
        /// run, it hides every submenu, this panel included, and recomputes pause.
        /// </summary>
        public void ShowConfirmationPanel(string text, UnityAction action)
        {
            SetGameToPaused(true);
            _confirmationPanel.gameObject.SetActive(true);
            _confirmationPanel.SetConfirmation(text, ToggleInGameMenu, action);
        }

        public void HideResourceBar()
        {
            // GetComponentInChildren skips inactive objects, so once the bar is hidden, later
            // calls find nothing and do nothing.
            var resourceBar = _bottomPanel.GetComponentInChildren<ResourceBar>();
            if (resourceBar != null)
            {
                resourceBar.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The utility bar is visible only while a timer runs; EndTimer stops the countdown before
        /// hiding it.
        /// </summary>
        public void StartTimer(int timeLimitInSeconds, UnityAction timerExpiredAction)
        {
            _utilityBar.gameObject.SetActive(true);
            _utilityBar.StartTimer(timeLimitInSeconds, timerExpiredAction);
        }

        public void EndTimer()
        {
            _utilityBar.EndTimer();
            _utilityBar.gameObject.SetActive(false);
        }


        /// <summary>
        /// Both over-menus pause the game and block input until a menu change unpauses it.
        /// </summary>
        private void ShowGameOverMenu(bool vicotry)
        {
            SetGameToPaused(true);
            _gameOverMenu.gameObject.SetActive(true);
            _gameOverMenu.ShowVictory(vicotry);
        }

        private void ShowSkirmishOverMenu(bool vicotry)
        {
            SetGameToPaused(true);
            _skirmishOverMenu.gameObject.SetActive(true);
            _skirmishOverMenu.ShowVictory(vicotry);
        }

        /// <summary>
        /// Wired up outside code, as its attribute marks. Clicks are ignored while input is
        /// blocked, for example during pause or a cut scene, and only the left button selects.
        /// </summary>
        [UsedImplicitly]
        public void OnIdleWorkerClick(BaseEventData data)
        {
            if (InputManager.InputBlocked) return;

            var pointerEventData = (PointerEventData) data;
            if (pointerEventData.button == PointerEventData.InputButton.Left)
            {
                SelectIdleWorker();
            }
        }

        /// <summary>
        /// If the current idle worker is already selected, it advances to the next one, so repeated
        /// clicks or F8 presses cycle through idle workers.
        /// </summary>
        private void SelectIdleWorker()
        {
            var worker = PeasantManager.Default.GetCurentIdleWorker();
            if (worker != null && SelectionManager.Default.CurrentSelection.GetSelected().Contains(worker.GetComponent<Selectable>()))
            {
                worker = PeasantManager.Default.GetNextIdleWorker();
            }

            if (worker != null)
            {
                // Holding either Shift key adds the worker to the existing selection instead of
                // replacing it.
                var isInMultiSelect = InputManager.GetKeyAny(KeyCode.LeftShift) ||
                                      InputManager.GetKeyAny(KeyCode.RightShift);

                if (!isInMultiSelect)
                {
                    SelectionManager.Default.Deselect();
                }

                SelectionManager.Default.SelectSingle(worker.GetComponent<Selectable>());
                // Centers the camera on the chosen worker.
                MainCamera.Default.SetOnPosition(worker.transform.position);
            }
        }

        /// <summary>
        /// UserInfo carries the idle count as an int. For example, a count of 3 sets the text to
        /// "3" and shows the button, and 0 hides it.
        /// </summary>
        private void OnIdleWorkerCountChanged(Notification notification)
        {
            var count = (int) notification.UserInfo;

            _idleWorkerCounText.text = count + string.Empty;

            if (count == 0 && _idleWorkerButton.gameObject.activeInHierarchy)
            {
                _idleWorkerButton.gameObject.SetActive(false);
            }
            if (count > 0 && !_idleWorkerButton.gameObject.activeInHierarchy)
            {
                _idleWorkerButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Victory is reported only when a winner exists and its Active flag is set; a null winner
        /// means defeat.
        /// </summary>
        private void OnGameOverNotification(Notification notification)
        {
            var gameOverParams = (GameOverParams) notification.UserInfo;
            if (gameOverParams.IsSkirmish)
            {
                ShowSkirmishOverMenu(gameOverParams.Winner != null && gameOverParams.Winner.Active);
            }
            else
            {
                ShowGameOverMenu(gameOverParams.Winner != null && gameOverParams.Winner.Active);
            }
        }

        public void FlashMessage(string message)
        {
            _messagesPanel.FlashMessage(message);
        }

        /// <summary>
        /// Blocks input first, then swaps the bottom panel and menu button for the cut-scene panel
        /// and asks bars to refresh their visibility.
        /// </summary>
        public void BeginCutScene()
        {
            InputManager.BlockInput();

            _bottomPanel.gameObject.SetActive(false);
            _menuButton.gameObject.SetActive(false);
            _cutScenePanel.gameObject.SetActive(true);

            NotificationCenter.Default.PostNotification("BarableBase.RefreshBarVisibilityNotification");
        }

        /// <summary>
        /// Mirrors BeginCutScene in reverse, unblocking input last.
        /// </summary>
        public void EndCutScene()
        {
            _bottomPanel.gameObject.SetActive(true);
            _menuButton.gameObject.SetActive(true);
            _cutScenePanel.gameObject.SetActive(false);

            NotificationCenter.Default.PostNotification("BarableBase.RefreshBarVisibilityNotification");

            InputManager.UnblockInput();
        }

        /// <summary>
        /// Clears any cut-scene dialog, shows the overlay and fades it to opaque. The overlay stays
        /// active and black afterwards, until FadeFromBlack or CancelFadeFromBlack hides it. Keep
        /// the returned coroutine to cancel the fade.
        /// </summary>
        public Coroutine FadeToBlack(UnityAction doneAction, float duration = 3.0f)
        {
            if (_cutScenePanel.gameObject.activeInHierarchy)
            {
                _cutScenePanel.Clear();
            }

            _blackOverlay.gameObject.SetActive(true);
            return StartCoroutine(FadeImage(false, duration, doneAction));
        }

        /// <summary>
        /// Doesn't activate the overlay itself; it expects one left active by FadeToBlack, and
        /// hides it when the fade ends.
        /// </summary>
        public Coroutine FadeFromBlack(UnityAction doneAction, float duration = 3.0f)
        {
            return StartCoroutine(FadeImage(true, duration, doneAction));
        }

        /// <summary>
        /// Snaps to fully opaque and leaves the overlay active, like a finished fade, except the
        /// done action never runs.
        /// </summary>
        public void CancelFadeToBlack(Coroutine corutine)
        {
            StopCoroutine(corutine);

            var image = _blackOverlay.GetComponent<Image>();
            image.color = new Color(0f, 0f, 0f, 1);
        }

        /// <summary>
        /// Hides the overlay at once; the done action never runs.
        /// </summary>
        public void CancelFadeFromBlack(Coroutine corutine)
        {
            StopCoroutine(corutine);

            _blackOverlay.gameObject.SetActive(false);
        }


        /// <summary>
        /// Counts elapsed time with Time.unscaledDeltaTime, so the fade still progresses while
        /// paused at a near-zero time scale. Each step waits for the end of the frame, then sets
        /// the alpha to elapsed divided by duration; with duration 3, at 1.5 seconds the alpha is
        /// 0.5.
        /// </summary>
        private IEnumerator FadeImage(bool fadeAway, float duration, UnityAction doneAction)
        {
            var image = _blackOverlay.GetComponent<Image>();
            if (fadeAway)
            {
                // fade from opaque to transparent
                for (float i = duration; i >= 0; i -= Time.unscaledDeltaTime)
                {
                    yield return new WaitForEndOfFrame();
                    image.color = new Color(0, 0, 0, i / duration);
                }

                _blackOverlay.gameObject.SetActive(false);

                if (doneAction != null)
                {
                    doneAction();
                }
            }
            else
            {
                // The loop exits once elapsed time passes the duration, so the last alpha can fall
                // just short of 1, for example 2.99 / 3.
                for (float i = 0; i <= duration; i += Time.unscaledDeltaTime)
                {
                    yield return new WaitForEndOfFrame();
                    image.color = new Color(0, 0, 0, i / duration);
                }

                if (doneAction != null)
                {
                    doneAction();
                }
            }
        }

        /// <summary>
        /// Does nothing when the prefab is unassigned; otherwise it hands the text the world
        /// position, the top-panel offset and the canvas scale factor.
        /// </summary>
        public void FlashWorldText(string text, Vector3 position, Color color)
        {
            if (_worldFlashTextPrefab != null)
            {
                var worldFlashTextGo = SpawnTopPanelElement(_worldFlashTextPrefab);
                worldFlashTextGo.GetComponent<WorldFlashText>()
                    .AnchorTextToPosition(text, position, GetTopPanelContainerOffset(), color, _uiCanvas.scaleFactor);
            }
        }

        /// <summary>
        /// The panel shows the text, the clip and the unit's Order-race icon. The name plate uses
        /// the owner's army color, or gray when the unit has no Loyal or no owner. The bubble gets
        /// null text. The wait uses WaitForSeconds, which runs on scaled time and nearly stalls
        /// while paused.
        /// </summary>
        public Coroutine ShowCutSceneDialog(Unit unit, string text, AudioClip audioClip,
            float waitTimeAfterPlayback = 0.0f, CutSceneDialogFinishedCallBack callBack = null)
        {
            var loyal = unit.GetComponent<Loyal>();
            var color = loyal != null && loyal.Player != null ? loyal.GetArmyColor() : Color.gray;

            _cutScenePanel.ShowCutSceneDialog(text, audioClip, unit.Icon.GetIcon(Race.Order), color,
                unit.Name);

            GameObject bubble = null;
            if (_unitBubblePrefab != null)
            {
                bubble = SpawnTopPanelElement(_unitBubblePrefab);
                bubble.GetComponent<UnitTextBubble>()
                    .AnchorTextToObject(null, unit.gameObject, GetTopPanelContainerOffset(), _uiCanvas.scaleFactor,
                        Vector2.up * 1.5f);
            }

            // Wait length is the clip length plus the extra time; for example, a 4.2 s clip with
            // 1.0 extra waits 5.2 s, and no clip waits only the extra time. The coroutine does not
            // hide the panel text; HideCutSceneDialog does.
            return StartCoroutine(
                WaitForAudioToFinishBubble((audioClip != null ? audioClip.length : 0.0f) + waitTimeAfterPlayback,
                    callBack, bubble));
        }

        public void HideCutSceneDialog()
        {
            _cutScenePanel.HideCutSceneDialog();
        }

        public bool IsCutSceneActive()
        {
            return _cutScenePanel.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Icon bubbles have no timer, so the caller must destroy the returned object. The result
        /// is null when the prefab is missing.
        /// </summary>
        public GameObject ShowUnitIconBubble(Unit unit, Sprite icon)
        {
            return ShowObjectIconBubble(unit.gameObject, icon);
        }

        public GameObject ShowObjectIconBubble(GameObject anchorObject, Sprite icon)
        {
            if (_unitIconBubblePrefab == null) return null;

            var bubble = SpawnTopPanelElement(_unitIconBubblePrefab);
            bubble.GetComponent<UnitIconBubble>()
                .AnchorIconToObject(icon, anchorObject, GetTopPanelContainerOffset(), _uiCanvas.scaleFactor,
                    Vector2.up * 1.5f);

            return bubble;
        }

        /// <summary>
        /// Returns null without starting a coroutine when the prefab is missing, so the callback
        /// never fires. Audio plays either globally or through the unit's UnitAudible. Without a
        /// UnitAudible nothing plays, but the wait still lasts the clip length.
        /// </summary>
        public Coroutine ShowUnitBubbleDialog(Unit unit, string text, AudioClip audioClip, bool useGlobalAudio,
            float waitTimeAfterPlayback = 0.0f, CutSceneDialogFinishedCallBack callBack = null)
        {
            if (_unitBubblePrefab == null) return null;

            GameObject bubble = SpawnTopPanelElement(_unitBubblePrefab);
            bubble.GetComponent<UnitTextBubble>()
                .AnchorTextToObject(text, unit.gameObject, GetTopPanelContainerOffset(), _uiCanvas.scaleFactor,
                    Vector2.up * 1.5f);

            if (audioClip != null)
            {
                if (useGlobalAudio)
                {
                    GlobalAudio.Default.PlayGenericAudio(audioClip);
                }
                else
                {
                    var unitAudible = unit.GetComponent<Entities.Units.UnitAudible>();
                    if (unitAudible != null)
                    {
                        unitAudible.SpeakClip(audioClip);
                    }
                }
            }

            return StartCoroutine(
                WaitForAudioToFinishBubble((audioClip != null ? audioClip.length : 0.0f) + waitTimeAfterPlayback,
                    callBack, bubble));
        }

        /// <summary>
        /// Shows the text in the bottom middle panel instead of a bubble. It returns null, and
        /// never calls back, when no active MiddlePanel is found. Audio always plays globally.
        /// </summary>
        public Coroutine ShowUnitPanelDialog(Unit unit, string text, AudioClip audioClip,
            float waitTimeAfterPlayback = 0.0f, CutSceneDialogFinishedCallBack callBack = null)
        {
            var middlePanel = _bottomPanel.GetComponentInChildren<MiddlePanel>();
            if (middlePanel == null)
            {
                return null;
            }

            var loyal = unit.GetComponent<Loyal>();
            var color = loyal != null && loyal.Player != null ? loyal.GetArmyColor() : Color.gray;

            middlePanel.ShowDialogDetail(text, unit.Icon.GetIcon(Race.Order), color, unit.Name);

            GameObject bubble = null;
            if (_unitBubblePrefab != null)
            {
                bubble = SpawnTopPanelElement(_unitBubblePrefab);
                bubble.GetComponent<UnitTextBubble>()
                    .AnchorTextToObject(null, unit.gameObject, GetTopPanelContainerOffset(), _uiCanvas.scaleFactor,
                        Vector2.up * 1.5f);
            }

            if (audioClip != null)
            {
                GlobalAudio.Default.PlayGenericAudio(audioClip);
            }

            return StartCoroutine(
                WaitForAudioToFinishPanel((audioClip != null ? audioClip.length : 0.0f) + waitTimeAfterPlayback,
                    callBack, bubble));
        }

        /// <summary>
        /// Removes every active UnitTextBubble in the scene, not just the one tied to this
        /// coroutine. It also hides the panel dialog and stops global audio; the callback is
        /// skipped.
        /// </summary>
        public void CancelTalkingDialogs(Coroutine corutine)
        {
            StopCoroutine(corutine);

            // cleanup old bubbles now
            foreach (var b in FindObjectsOfType<UnitTextBubble>())
            {
                Destroy(b.gameObject);
            }

            var middlePanel = _bottomPanel.GetComponentInChildren<MiddlePanel>();
            if (middlePanel != null)
            {
                middlePanel.HideDialogDetial();
            }

            GlobalAudio.Default.StopGenericAudio();
        }

        /// <summary>
        /// The null check covers a missing prefab and, through Unity's overloaded null check, a
        /// bubble already destroyed by CancelTalkingDialogs.
        /// </summary>
        private IEnumerator WaitForAudioToFinishBubble(float clipLength, CutSceneDialogFinishedCallBack callBack,
            GameObject bubble)
        {
            yield return new WaitForSeconds(clipLength);

            if (bubble != null)
            {
                Destroy(bubble);
            }

            if (callBack != null)
            {
                callBack();
            }
        }

        /// <summary>
        /// Same as the bubble variant, but also hides the middle panel's dialog before the
        /// callback.
        /// </summary>
        private IEnumerator WaitForAudioToFinishPanel(float clipLength, CutSceneDialogFinishedCallBack callBack,
            GameObject bubble)
        {
            yield return new WaitForSeconds(clipLength);

            if (bubble != null)
            {
                Destroy(bubble);
            }

            var middlePanel = _bottomPanel.GetComponentInChildren<MiddlePanel>();
            if (middlePanel != null)
            {
                middlePanel.HideDialogDetial();
            }

            if (callBack != null)
            {
                callBack();
            }
        }

        public void ShowDescription(string title, string description)
        {
            _actionTooltip.ShowDescription(title, description);
        }

        public void HideDescription()
        {
            _actionTooltip.HideItemDescription();
        }

        /// <summary>
        /// Pausing sets a tiny non-zero time scale instead of zero. Resuming restores the settings'
        /// game speed, not whatever scale was set before.
        /// </summary>
        private void SetGameToPaused(bool paused)
        {
            Time.timeScale = paused ? 0.00001f : SettingsManager.Default.GameSpeed;

            if (paused)
            {
                InputManager.BlockInput();
            }
            else
            {
                InputManager.UnblockInput();
            }
        }

        /// <summary>
        /// Only the vertical offset is used: the top panel's bottom inset times this object's
        /// vertical local scale; x is always 0.
        /// </summary>
        private Vector2 GetTopPanelContainerOffset()
        {
            var topPanelResolutionRect = _topPanelContainer.GetComponent<RectTransform>();
            return new Vector2(0.0f, topPanelResolutionRect.offsetMin.y * transform.localScale.y);
        }

        public float GetBottomPanelHeight()
        {
            // Scaled the same way as the top-panel offset, so both are in the same units.
            return _bottomPanelRectTransform.sizeDelta.y * transform.localScale.y;
        }

        /// <summary>
        /// Parents the element under the top panel and makes it the first sibling, so it draws
        /// behind the panel's other children. It is then scaled to 0.65 of its size.
        /// </summary>
        private GameObject SpawnTopPanelElement(GameObject prefab)
        {
            var element = Instantiate(prefab);
            element.transform.SetParent(_topPanelContainer.transform);
            element.transform.SetAsFirstSibling();
            element.transform.localScale = Vector3.one * 0.65f;

            return element;
        }
    }
}
