/*
 * Builds the command card into the overlay: one action tooltip, held by both the overlay and the
 * ActionsPanel, and a 320 x 240 panel whose cells come from a single cached cell prefab. CardSlot
 * is the one source of cell and panel positions, in screen pixels on an 80 px grid set against the
 * screen's right edge. CommandCardLayout uses it at Start to place the panel and each child cell.
 * ActionCellEvents turns a cell's pointer events into calls on the ActionButton and
 * ActionsPanelCell that the prefab puts beside it.
 */
using Host.Configs;
using UI.BottomPanel.ActionsPanel;
using UI.Elements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>
    /// The command card: the overlay's ActionsPanel with its twelve ActionButton cells (four columns, three rows,
    /// at the bottom right of the screen; slot i is "ActionCell#(i+1)" for the `ui` command) and the action tooltip.
    /// </summary>
    public static partial class SkirmishMapScene
    {
        /// <summary>
        /// Cells are 72 px on an 80 px pitch, which leaves an 8 px gap between neighbours.
        /// </summary>
        public const float CardCellSize = 72f;

        /// <summary>
        /// Set by the first ActionCellPrefab call and returned by every later one, so repeated
        /// builds reuse one prefab instead of making another.
        /// </summary>
        private static GameObject _actionCellPrefab;

        /// <summary>The screen centre of a command-card slot (0..11).</summary>
        public static Vector2 CardSlot(int slot)
        {
            // The column is slot % 4 and the row is slot / 4, counted from the top. With W for
            // Screen.width, slot 0 is (W - 280, 240), slot 5 is (W - 200, 160) and slot 11 is (W -
            // 40, 80). The three rows span y 40 to 280 and the four columns span x W - 320 to W. A
            // slot past 11 falls to y 0 or lower, outside the panel.
            return new Vector2(Screen.width - 4 * 80f + 40f + slot % 4 * 80f, 240f - slot / 4 * 80f);
        }

        static partial void MakeCommandCard(GameObject overlay, UI.UIOverlay component)
        {
            // MakeMiddlePanel reads `_actionTooltip` back from the overlay, so it relies on this
            // tooltip having been stored here first.
            var tooltip = ActionTooltip(overlay.transform);
            component.Set("_actionTooltip", tooltip);
            var panel = Ui("ActionsPanel", overlay.transform, 0f, 0f, 4 * 80f, 3 * 80f);
            // The panel gets the cached cell prefab and the very tooltip the overlay holds.
            panel.AddComponent<ActionsPanel>().Set("_cellPrefab", ActionCellPrefab()).Set("_actionTooltip", tooltip);
            // This component places the panel and its cells once, at Start, using CardSlot.
            panel.AddComponent<CommandCardLayout>();
        }

        private static GameObject ActionCellPrefab()
        {
            if (_actionCellPrefab != null)
            {
                return _actionCellPrefab;
            }

            _actionCellPrefab = GameObject.CreatePrefab("ActionCell", cell =>
            {
                var rect = cell.AddComponent<RectTransform>();
                // Only the cell's size is set here; its screen position comes later from
                // CommandCardLayout.
                rect.sizeDelta = new Vector2(CardCellSize, CardCellSize);
                // The cell's background: a raycast target that stays while the cell is empty.
                Image("Background", cell.transform, 0f, 0f, CardCellSize, CardCellSize);
                // The main image, the background and the overlay images made by CellImage are all
                // 72 x 72 on one centre, so they stack over each other.
                var main = cell.AddComponent<Image>();
                var button = cell.AddComponent<ActionButton>();
                // The cooldown, border, autocast and not-clickable images only draw; CellImage
                // turns their raycast target off, so the background and main image take the
                // pointer.
                button.Set("_mainImage", main).Set("_coolDownImage", CellImage(cell, "CoolDown"))
                    .Set("_borderImage", CellImage(cell, "Border")).Set("_autoCastImage", CellImage(cell, "AutoCast"))
                    .Set("_notClickableImage", CellImage(cell, "NotClickable"));
                // ActionsPanelCell and ActionCellEvents must sit on the same object as
                // ActionButton, because the events fetch both with GetComponent.
                cell.AddComponent<ActionsPanelCell>().Set("_actionButton", button);
                cell.AddComponent<ActionCellEvents>();
            });
            return _actionCellPrefab;
        }

        private static Image CellImage(GameObject cell, string name)
        {
            var image = Image(name, cell.transform, 0f, 0f, CardCellSize, CardCellSize);
            image.raycastTarget = false;
            return image;
        }

        private static ActionTooltip ActionTooltip(Transform overlay)
        {
            // The tooltip is 320 x 160. Gold, wood, food and time values become children of the
            // resources panel, and energy and cooldown values become children of the spell panel.
            var root = Ui("ActionTooltip", overlay, 0f, 0f, 320f, 160f);
            var tooltip = root.AddComponent<ActionTooltip>();
            var resources = Ui("ResourcesPanel", root.transform);
            var spell = Ui("SpellPanel", root.transform);
            tooltip.Set("_title", Label("Title", root.transform)).Set("_description", Label("Description", root.transform))
                .Set("_resourcesPanel", resources).Set("_spellPanel", spell)
                .Set("_resourceGold", TooltipValue(resources, "Gold")).Set("_resourceWood", TooltipValue(resources, "Wood"))
                .Set("_resourceFood", TooltipValue(resources, "Food")).Set("_resourceTime", TooltipValue(resources, "Time"))
                .Set("_resourceEnergy", TooltipValue(spell, "Energy")).Set("_resourceCooldown", TooltipValue(spell, "Cooldown"));
            return tooltip;
        }

        private static GameObject TooltipValue(GameObject panel, string name)
        {
            var value = Ui(name, panel.transform);
            // Each value is a GameObject carrying a Text that takes no pointer events. The tooltip
            // is given the GameObject, not the Text.
            value.AddComponent<Text>().raycastTarget = false;
            return value;
        }
    }

    /// <summary>
    /// The cell prefab's event-trigger entries: a click calls ActionButton.OnClick, hover enter/exit the cell's
    /// hover events (which show and hide the tooltip).
    /// </summary>
    public class ActionCellEvents : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            // Looked up on each event rather than cached, so an object without an ActionButton
            // would throw here.
            GetComponent<ActionButton>().OnClick(eventData);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            GetComponent<ActionsPanelCell>().OnHoverEnterEvent();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            GetComponent<ActionsPanelCell>().OnHoverExitEvent();
        }
    }

    /// <summary>The panel's grid layout: places the cells ActionsPanel made, slot by slot, as a GridLayoutGroup would.</summary>
    public class CommandCardLayout : MonoBehaviour
    {
        private void Start()
        {
            // The casts require the panel and every child to carry a RectTransform.
            var panel = (RectTransform)transform;
            // CardSlot(5) is the centre of the second row's second column. Shifting it 40 px right
            // gives the grid's centre, (W - 160, 160), so the 320 x 240 panel covers exactly the
            // twelve slots.
            panel.position = (Vector3)(SkirmishMapScene.CardSlot(5) + new Vector2(40f, 0f));
            // Only children present when Start runs are placed. Child i goes to slot i in sibling
            // order.
            for (var i = 0; i < transform.childCount; i++)
            {
                var cell = (RectTransform)transform.GetChild(i);
                // Each cell is reset to 72 x 72, whatever size it was made with.
                cell.sizeDelta = new Vector2(SkirmishMapScene.CardCellSize, SkirmishMapScene.CardCellSize);
                cell.position = SkirmishMapScene.CardSlot(i);
            }
        }
    }
}
