using Host.Configs;
using UI.BottomPanel.BackpackPanel;
using UI.BottomPanel.HeroesPanel;
using UI.Elements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>
    /// The heroes panel (F1–F3): three hero cells in a row above the bottom panel's left end, each a portrait with
    /// health and mana bars and the unspent points. The cells are "HeroCell#1".."HeroCell#3" for the `ui` command
    /// (an empty cell is hidden).
    /// </summary>
    public static partial class SkirmishMapScene
    {
        public const float HeroCellSize = 64f;

        private static GameObject _heroCellPrefab;

        static partial void MakeHeroes(GameObject overlay, UI.UIOverlay component)
        {
            var panel = Ui("HeroesPanel", overlay.transform, 0f, 0f, 3 * 70f, 70f);
            panel.AddComponent<HeroesPanel>().Set("_cellPrefab", HeroCellPrefab());
            panel.AddComponent<HeroesLayout>();
            MakeBackpack(overlay, component);
        }

        public const float BackpackCellSize = 48f;

        /// <summary>The screen centre of a backpack slot (0..5): two rows of three, between the middle panel and the command card.</summary>
        public static Vector2 BackpackSlot(int slot)
        {
            return new Vector2(1380f + slot % 3 * 50f, 135f - slot / 3 * 50f);
        }

        /// <summary>
        /// The backpack panel: six item cells ("BackpackCell#1".."#6"), each holding an ActionButton ("BackpackItem")
        /// whose shortcut (1–6) uses its item, a click too, a right click drops it and a drag onto another cell swaps the
        /// two; a cover hides them when the selection carries no backpack.
        /// </summary>
        private static void MakeBackpack(GameObject overlay, UI.UIOverlay component)
        {
            var centre = BackpackSlot(1) + new Vector2(0f, -25f);
            var panel = Ui("BackpackPanel", overlay.transform, centre.x, centre.y, 3 * 50f, 2 * 50f);
            var content = Ui("Content", panel.transform, 0f, 0f, 3 * 50f, 2 * 50f);
            content.AddComponent<BackpackLayout>();
            var cover = Ui("Cover", panel.transform, 0f, 0f, 3 * 50f, 2 * 50f);
            panel.AddComponent<BackpackPanel>().Set("_cellPrefab", BackpackCellPrefab()).Set("_cover", cover).Set("_content", content)
                .Set("_actionTooltip", ConfigUtil.Get(component, "_actionTooltip"));
        }

        private static GameObject BackpackCellPrefab()
        {
            return GameObject.CreatePrefab("BackpackCell", cell =>
            {
                cell.AddComponent<RectTransform>().sizeDelta = new Vector2(BackpackCellSize, BackpackCellSize);
                // The button is a child: it hides while its item is dragged, and the cell still takes the drag's events.
                var item = Ui("BackpackItem", cell.transform, 0f, 0f, BackpackCellSize, BackpackCellSize);
                var button = item.AddComponent<ActionButton>();
                button.Set("_mainImage", item.AddComponent<Image>()).Set("_coolDownImage", CellImage(item, "CoolDown"))
                    .Set("_borderImage", CellImage(item, "Border")).Set("_autoCastImage", CellImage(item, "AutoCast"))
                    .Set("_notClickableImage", CellImage(item, "NotClickable"));
                item.AddComponent<BackpackItemEvents>();
                cell.AddComponent<BackpackPanelCell>().Set("_actionButton", button).Set("_actionButtonRectTransform", item.transform)
                    .Set("_outline", cell.AddComponent<Outline>());
                cell.AddComponent<BackpackCellEvents>();
            });
        }

        private static GameObject HeroCellPrefab()
        {
            if (_heroCellPrefab != null)
            {
                return _heroCellPrefab;
            }

            _heroCellPrefab = GameObject.CreatePrefab("HeroCell", cell =>
            {
                cell.AddComponent<RectTransform>().sizeDelta = new Vector2(HeroCellSize, HeroCellSize);
                var portrait = cell.AddComponent<Image>();
                portrait.material = new Material(Shader.Find("UI/Default"));
                cell.AddComponent<HeroesPanelCell>().Set("_portrait", portrait)
                    .Set("_healthBar", Ui("HealthBar", cell.transform, 0f, -26f, HeroCellSize, 4f).AddComponent<TinyBar>())
                    .Set("_manaBar", Ui("ManaBar", cell.transform, 0f, -30f, HeroCellSize, 4f).AddComponent<TinyBar>())
                    .Set("_pointsText", Label("Points", cell.transform, "", 24f, 24f));
                cell.AddComponent<HeroCellEvents>();
            });
            return _heroCellPrefab;
        }
    }

    /// <summary>The hero cell's event-trigger entry: a click (either button) calls HeroesPanelCell.OnClickHero.</summary>
    public class HeroCellEvents : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            GetComponent<HeroesPanelCell>().OnClickHero(eventData);
        }
    }

    /// <summary>The backpack button's event-trigger entry: a click (either button) calls ActionButton.OnClick.</summary>
    public class BackpackItemEvents : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            GetComponent<ActionButton>().OnClick(eventData);
        }
    }

    /// <summary>
    /// The backpack cell's event-trigger entries: hover enter/exit show and hide the item's tooltip; begin drag, drag and
    /// end drag call BackpackPanelCell.BeginDrag, Drag and Drop (the drop is handled by the dragged cell).
    /// </summary>
    public class BackpackCellEvents : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public void OnPointerEnter(PointerEventData eventData) => GetComponent<BackpackPanelCell>().OnHoverEnterEvent();

        public void OnPointerExit(PointerEventData eventData) => GetComponent<BackpackPanelCell>().OnHoverExitEvent();

        public void OnBeginDrag(PointerEventData eventData) => GetComponent<BackpackPanelCell>().BeginDrag(eventData);

        public void OnDrag(PointerEventData eventData) => GetComponent<BackpackPanelCell>().Drag(eventData);

        public void OnEndDrag(PointerEventData eventData) => GetComponent<BackpackPanelCell>().Drop(eventData);
    }

    /// <summary>The backpack's grid layout: places the six cells BackpackPanel made, slot by slot.</summary>
    public class BackpackLayout : MonoBehaviour
    {
        private void Start()
        {
            for (var i = 0; i < transform.childCount; i++)
            {
                var cell = (RectTransform)transform.GetChild(i);
                cell.sizeDelta = new Vector2(SkirmishMapScene.BackpackCellSize, SkirmishMapScene.BackpackCellSize);
                cell.position = SkirmishMapScene.BackpackSlot(i);
            }
        }
    }

    /// <summary>The panel's horizontal layout: places the cells HeroesPanel made side by side, above the bottom panel.</summary>
    public class HeroesLayout : MonoBehaviour
    {
        private void Start()
        {
            for (var i = 0; i < transform.childCount; i++)
            {
                var cell = (RectTransform)transform.GetChild(i);
                cell.sizeDelta = new Vector2(SkirmishMapScene.HeroCellSize, SkirmishMapScene.HeroCellSize);
                cell.position = new Vector2(40f + i * 70f, 240f);
            }
        }
    }
}
