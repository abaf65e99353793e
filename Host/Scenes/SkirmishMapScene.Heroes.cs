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

        /// <summary>
        /// The backpack panel: six item cells ("BackpackCell#1".."#6"), each an ActionButton whose shortcut (1–6) uses
        /// its item; a cover hides them when the selection carries no backpack.
        /// </summary>
        private static void MakeBackpack(GameObject overlay, UI.UIOverlay component)
        {
            var panel = Ui("BackpackPanel", overlay.transform, 400f, 40f, 3 * 50f, 2 * 50f);
            var content = Ui("Content", panel.transform, 0f, 0f, 3 * 50f, 2 * 50f);
            var cover = Ui("Cover", panel.transform, 0f, 0f, 3 * 50f, 2 * 50f);
            panel.AddComponent<BackpackPanel>().Set("_cellPrefab", BackpackCellPrefab()).Set("_cover", cover).Set("_content", content)
                .Set("_actionTooltip", ConfigUtil.Get(component, "_actionTooltip"));
        }

        private static GameObject BackpackCellPrefab()
        {
            return GameObject.CreatePrefab("BackpackCell", cell =>
            {
                var rect = cell.AddComponent<RectTransform>();
                rect.sizeDelta = new Vector2(48f, 48f);
                var button = cell.AddComponent<ActionButton>();
                button.Set("_mainImage", cell.AddComponent<Image>()).Set("_coolDownImage", CellImage(cell, "CoolDown"))
                    .Set("_borderImage", CellImage(cell, "Border")).Set("_autoCastImage", CellImage(cell, "AutoCast"))
                    .Set("_notClickableImage", CellImage(cell, "NotClickable"));
                cell.AddComponent<BackpackPanelCell>().Set("_actionButton", button).Set("_actionButtonRectTransform", rect)
                    .Set("_outline", cell.AddComponent<Outline>());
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
