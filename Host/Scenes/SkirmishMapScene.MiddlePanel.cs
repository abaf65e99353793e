/*
 * Builds the middle part of the bottom panel under the overlay's `_bottomPanel`: an entity detail,
 * a selection grid and a dialogue view, all on one 600 x 200 area and handed to MiddlePanel. It
 * reads the action tooltip that the command card stored on the overlay and passes that one tooltip
 * to both the attributes and the detail content. Each builder makes a child GameObject, adds its
 * script, and fills the script's named fields with the labels, images, bars and cell prefabs it
 * creates beneath it. The small MonoBehaviours after the builders forward pointer events to those
 * scripts, position a panel at Start, and run a grid layout every frame.
 */
using System.Collections.Generic;
using Entities;
using Host.Configs;
using UI.BottomPanel.ActionsPanel;
using UI.BottomPanel.MiddlePanel;
using UI.BottomPanel.MiddlePanel.EntityDetail;
using UI.BottomPanel.MiddlePanel.SelectionGroup;
using UI.Elements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>
    /// The bottom panel's middle part (MiddlePanel): one entity's detail (portrait, title, hit points, energy,
    /// experience, attributes / production queue / construction progress, hero attributes, modifiers, traits),
    /// the grid of a multiple selection, and the dialogue view. Names for the `ui` command: "Portrait",
    /// "CurrentTaskCell" and "QueueCell#k" (the production queue), "SelectionGroupCell#k", "Add" + attribute +
    /// "Button" (hero points).
    /// </summary>
    public static partial class SkirmishMapScene
    {
        static partial void MakeMiddlePanel(GameObject overlay, UI.UIOverlay component)
        {
            // Both values are read from the overlay's fields. The tooltip is the one
            // MakeCommandCard stored there, so the same tooltip serves the command card and this
            // panel.
            var bottom = (GameObject)ConfigUtil.Get(component, "_bottomPanel");
            var tooltip = (ActionTooltip)ConfigUtil.Get(component, "_actionTooltip");
            var root = Ui("MiddlePanel", bottom.transform, 0f, 0f, 600f, 200f);
            // Centred at (W / 2, 110), the 600 x 200 panel spans screen y 10 to 210.
            root.AddComponent<ScreenPlacement>().Position = new Vector2(Screen.width / 2f, 110f);
            var panel = root.AddComponent<MiddlePanel>();
            Set(panel, "_entityDetail", EntityDetail(root.transform, tooltip));
            Set(panel, "_selectionGroup", SelectionGroup(root.transform));
            Set(panel, "_dialogDetail", DialogDetail(root.transform));
        }

        private static Image Portrait(Transform parent, float x, float y, float size)
        {
            var portrait = Image("Portrait", parent, x, y, size, size);
            // Each portrait gets a new Material, so a script that changes one portrait's material
            // leaves the others alone.
            portrait.material = new Material(Shader.Find("UI/Default"));
            return portrait;
        }

        /// <summary>A text in a row of its own: the scripts show and hide the text's parent.</summary>
        private static Text Row(string name, Transform parent, float x, float y)
        {
            // The row's Image gives the row a raycast target, which the armor and melee hover
            // handlers need. The label is the row's child, so callers reach the row through the
            // label's parent.
            var row = Ui(name + "Row", parent, x, y, 100f, 20f);
            row.AddComponent<Image>();
            return Label(name, row.transform);
        }

        private static EntityDetail EntityDetail(Transform parent, ActionTooltip tooltip)
        {
            var root = Ui("EntityDetail", parent, 0f, 0f, 600f, 200f);
            var detail = root.AddComponent<EntityDetail>();
            // The portrait is a child of the EntityDetail object, which PortraitEvents finds with
            // GetComponentInParent when the portrait is clicked.
            var portrait = Portrait(root.transform, -250f, 40f, 80f);
            portrait.gameObject.AddComponent<PortraitEvents>();
            Set(detail, "_portrait", portrait);
            Set(detail, "_title", Label("Title", root.transform, "", 0f, 85f));
            // The `_healthpoints` field gets the label object named Hitpoints.
            Set(detail, "_healthpoints", Label("Hitpoints", root.transform, "", -250f, -20f));
            Set(detail, "_energy", Label("Energy", root.transform, "", -250f, -40f));
            // The experience strip is 300 px wide at y -85. Level text sits 100 px left of its
            // centre, progress text 100 px right, and a 5 px bar runs across the middle.
            var experience = Ui("Experience", root.transform, 0f, -85f, 300f, 20f);
            Set(detail, "_experienceLevelText", Label("ExperienceLevel", experience.transform, "", -100f));
            Set(detail, "_experienceProgressText", Label("ExperienceProgress", experience.transform, "", 100f));
            Set(detail, "_experiencedProgress", Ui("ExperienceBar", experience.transform, 0f, 0f, 300f, 5f).AddComponent<TinyBar>());
            Set(detail, "_detailMiddleContent", DetailMiddleContent(root.transform, tooltip));
            Set(detail, "_heroicAttributes", HeroicAttributes(root.transform));
            Set(detail, "_modifiers", EntityModifiers(root.transform));
            Set(detail, "_traits", EntityTraits(root.transform));
            return detail;
        }

        private static DetailMiddleContent DetailMiddleContent(Transform parent, ActionTooltip tooltip)
        {
            var root = Ui("DetailMiddleContent", parent, 0f, 20f, 300f, 120f);
            var content = root.AddComponent<DetailMiddleContent>();
            Set(content, "_attributes", Attributes(root.transform, tooltip));
            Set(content, "_productionQueue", ProductionQueue(root.transform));
            Set(content, "_progress", Progress(root.transform));
            Set(content, "_actionTooltip", tooltip);
            return content;
        }

        private static Attributes Attributes(Transform parent, ActionTooltip tooltip)
        {
            var root = Ui("Attributes", parent, 0f, 0f, 300f, 120f);
            var attributes = root.AddComponent<Attributes>();
            var icons = new List<ArmorIcon>();
            // Adds one ArmorIcon per ArmorType value, in enum order, each with the blank sprite,
            // so the list holds an entry for every armor type.
            foreach (ArmorType type in System.Enum.GetValues(typeof(ArmorType)))
            {
                icons.Add(new ArmorIcon { Type = type, Icon = Blank.Sprite });
            }

            Set(attributes, "_armorIcons", icons);
            // Left column: speed at y 40 and armor at y 0. Right column: melee, ranged, siege and
            // magic, from y 40 down in 25 px steps.
            Set(attributes, "_speed", Row("Speed", root.transform, -75f, 40f));
            var armor = Row("Armor", root.transform, -75f, 0f);
            // The hover handler goes on the row object, not the label. Its Damage flag stays
            // false, so hovering the armor row calls ArmorHoverEnter.
            armor.transform.parent.gameObject.AddComponent<AttributeHoverEvents>();
            Set(attributes, "_armor", armor);
            // The armor icon sits inside the armor row, 60 px left of the row's centre.
            Set(attributes, "_armorIcon", Image("ArmorIcon", armor.transform.parent, -60f, 0f, 20f, 20f));
            var melee = Row("Melee", root.transform, 75f, 40f);
            // Only the melee row gets the damage hover. The ranged, siege and magic rows have no
            // pointer handler of their own.
            melee.transform.parent.gameObject.AddComponent<AttributeHoverEvents>().Damage = true;
            Set(attributes, "_melee", melee);
            Set(attributes, "_ranged", Row("Ranged", root.transform, 75f, 15f));
            Set(attributes, "_siege", Row("Siege", root.transform, 75f, -10f));
            Set(attributes, "_magic", Row("Magic", root.transform, 75f, -35f));
            Set(attributes, "_actionTooltip", tooltip);
            return attributes;
        }

        private static ProgressBar ProgressBar(Transform parent, float y)
        {
            var bar = Ui("ProgressBar", parent, 0f, y, 200f, 10f).AddComponent<ProgressBar>();
            var foreground = Ui("Foreground", bar.transform, 0f, 0f, 200f, 10f);
            // The bar keeps the 200 x 10 foreground's RectTransform together with a RectMask2D on
            // that same object, which clips the foreground's children to its rectangle.
            Set(bar, "_foregroundRect", (RectTransform)foreground.transform);
            Set(bar, "_foregroundImageMask", foreground.AddComponent<RectMask2D>());
            return bar;
        }

        private static ProductionQueueCell QueueCell(string name, Transform parent, float x, float y)
        {
            var cell = Ui(name, parent, x, y, 40f, 40f);
            var image = cell.AddComponent<Image>();
            // Each cell gets its own Material, as the portraits do.
            image.material = new Material(Shader.Find("UI/Default"));
            return Set(cell.AddComponent<ProductionQueueCell>(), "_image", image);
        }

        private static ProductionQueue ProductionQueue(Transform parent)
        {
            var root = Ui("ProductionQueue", parent, 0f, 0f, 300f, 120f);
            var queue = root.AddComponent<ProductionQueue>();
            Set(queue, "_progressBar", ProgressBar(root.transform, 20f));
            Set(queue, "_currentCell", QueueCell("CurrentTaskCell", root.transform, -120f, 30f));
            Set(queue, "_currentText", Label("CurrentTask", root.transform, "", 0f, 40f));
            var items = Ui("QueueItems", root.transform, 0f, -30f, 300f, 40f);
            // Makes five cells 50 px apart, centred at x -100, -50, 0, 50 and 100, all with the
            // same name.
            var cells = new ProductionQueueCell[5];
            for (var i = 0; i < cells.Length; i++)
            {
                cells[i] = QueueCell("QueueCell", items.transform, -100f + i * 50f, 0f);
            }

            Set(items.AddComponent<QueueItems>(), "_queueCells", cells);
            // This reads back the QueueItems component added on the line above and gives that same
            // component to the queue.
            Set(queue, "_queueItems", items.GetComponent<QueueItems>());
            return queue;
        }

        private static Progress Progress(Transform parent)
        {
            // Progress fills the same 300 x 120 area as Attributes and ProductionQueue. Its bar is
            // at the centre and its text 20 px above.
            var root = Ui("Progress", parent, 0f, 0f, 300f, 120f);
            var progress = root.AddComponent<Progress>();
            Set(progress, "_progressBar", ProgressBar(root.transform, 0f));
            Set(progress, "_currentText", Label("ProgressText", root.transform, "", 0f, 20f));
            return progress;
        }

        private static HeroicAttributes HeroicAttributes(Transform parent)
        {
            var root = Ui("HeroicAttributes", parent, 200f, 0f, 150f, 160f);
            var attributes = root.AddComponent<HeroicAttributes>();
            var names = new[] { "Constitution", "Dexterity", "Stamina", "Rage", "Cunning", "Intelligence" };
            // names and clicks are parallel arrays: entry i's label, field names and button
            // handler all come from index i. The two arrays must stay in the same order, and
            // clicks must be at least as long as names, because the loop runs over names.Length.
            var clicks = new UnityEngine.Events.UnityAction[]
            {
                attributes.AddConstitutionClick, attributes.AddDexterityClick, attributes.AddStaminaClick,
                attributes.AddRageClick, attributes.AddCunningClick, attributes.AddIntelligenceClick
            };
            for (var i = 0; i < names.Length; i++)
            {
                // Rows step down 25 px from y 70, so Constitution sits at 70 and Intelligence at
                // -55. Each add button sits 60 px to the right.
                var text = Row(names[i], root.transform, 0f, 70f - i * 25f);
                // Field names come from the lower-cased attribute name. For example, Constitution
                // fills `_constitution` and `_constitutionButton`, and its button object is named
                // AddConstitutionButton.
                Set(attributes, "_" + names[i].ToLowerInvariant(), text);
                Set(attributes, "_" + names[i].ToLowerInvariant() + "Button",
                    Button("Add" + names[i] + "Button", root.transform, clicks[i], 60f, 70f - i * 25f));
            }

            // Available points go below the six rows, at y -80.
            Set(attributes, "_availablePoints", Row("AvailablePoints", root.transform, 0f, -80f));
            return attributes;
        }

        private static EntityModifiers EntityModifiers(Transform parent)
        {
            var root = Ui("EntityModifiers", parent, 0f, -60f, 300f, 30f);
            var modifiers = root.AddComponent<EntityModifiers>();
            // The modifier tooltip is a sibling of the modifiers strip under EntityDetail, 150 px
            // above centre, and starts inactive. The modifiers script gets it through its Tooltip
            // member.
            var tooltip = Ui("ModifierTooltip", parent, 0f, 150f, 300f, 80f).AddComponent<EntityModifierTooltip>();
            Set(tooltip, "_title", Label("Title", tooltip.transform, "", 0f, 25f));
            Set(tooltip, "_description", Label("Description", tooltip.transform));
            tooltip.gameObject.SetActive(false);
            modifiers.Tooltip = tooltip;
            // The prefab is assigned straight to the public field, not through Set. Each cell is
            // 30 x 30, uses its own Image as the icon, has a counter label, and carries
            // HoverEvents to forward hover.
            modifiers._modiferCellPrefab = GameObject.CreatePrefab("ModifierCell", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(30f, 30f);
                var cell = prefab.AddComponent<EntityModifierCell>();
                Set(cell, "_icon", prefab.AddComponent<Image>());
                Set(cell, "_counter", Label("Counter", prefab.transform));
                prefab.AddComponent<HoverEvents>();
            });
            return modifiers;
        }

        private static EntityTraits EntityTraits(Transform parent)
        {
            var root = Ui("EntityTraits", parent, 0f, -40f, 300f, 20f);
            var traits = root.AddComponent<EntityTraits>();
            // Trait cells are 60 x 20 Text cells with no pointer handler.
            traits._traitCellPrefab = GameObject.CreatePrefab("TraitCell", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(60f, 20f);
                prefab.AddComponent<Text>();
                prefab.AddComponent<EntityTraitCell>();
            });
            return traits;
        }

        private static SelectionGroup SelectionGroup(Transform parent)
        {
            var root = Ui("SelectionGroup", parent, 0f, 0f, 480f, 160f);
            var group = root.AddComponent<SelectionGroup>();
            // Twelve fixed columns of 40 x 50 cells fill the 480 px width exactly. The 160 px
            // height holds three rows (150 px), so a thirty-seventh cell would start a fourth row
            // past the area's bottom.
            var layout = root.AddComponent<GridLayoutGroup>();
            layout.cellSize = new Vector2(40f, 50f);
            layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            layout.constraintCount = 12;
            // LayoutPass re-runs this grid every frame.
            root.AddComponent<LayoutPass>();
            var cellPrefab = GameObject.CreatePrefab("SelectionGroupCell", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(40f, 50f);
                var cell = prefab.AddComponent<SelectionGroupCell>();
                // Cell layout: a full-size border, a 36 px portrait 5 px above centre, and 4 px
                // health and mana bars at y -18 and -23.
                Set(cell, "_border", Image("Border", prefab.transform, 0f, 0f, 40f, 50f));
                Set(cell, "_portrait", Portrait(prefab.transform, 0f, 5f, 36f));
                Set(cell, "_healthBar", Ui("HealthBar", prefab.transform, 0f, -18f, 36f, 4f).AddComponent<TinyBar>());
                Set(cell, "_manaBar", Ui("ManaBar", prefab.transform, 0f, -23f, 36f, 4f).AddComponent<TinyBar>());
                // HoverEvents sends a click on this cell to SelectionGroupCell.OnClick. Its hover
                // calls find no EntityModifierCell here and do nothing.
                prefab.AddComponent<HoverEvents>();
            });
            Set(group, "_cellPrefab", cellPrefab);
            Set(group, "_layoutGroup", layout);
            return group;
        }

        private static DialogDetail DialogDetail(Transform parent)
        {
            var root = Ui("DialogDetail", parent, 0f, 0f, 600f, 200f);
            var dialog = root.AddComponent<DialogDetail>();
            // The dialogue view reuses the entity detail's portrait and title placement and puts
            // the text at the centre.
            Set(dialog, "_portrait", Portrait(root.transform, -250f, 40f, 80f));
            Set(dialog, "_title", Label("SpeakerName", root.transform, "", 0f, 85f));
            Set(dialog, "_text", Label("DialogText", root.transform, "", 0f, 0f));
            return dialog;
        }
    }

    /// <summary>The portrait's click entry: EntityDetail.OnPortraitClick (centres the camera on the entity).</summary>
    public class PortraitEvents : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            // Walks up from the portrait to the EntityDetail holding it, so the portrait must stay
            // within that object's hierarchy.
            GetComponentInParent<EntityDetail>().OnPortraitClick();
        }
    }

    /// <summary>
    /// The event-trigger entries of the middle panel's cell prefabs: a selection cell's click calls its OnClick,
    /// a modifier cell's hover shows and hides the modifier tooltip.
    /// </summary>
    public class HoverEvents : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            // One component serves both selection and modifier cells. Each event looks for the
            // script it needs and does nothing on an object that lacks it.
            var cell = GetComponent<SelectionGroupCell>();
            if (cell != null)
            {
                cell.OnClick(eventData);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            var cell = GetComponent<EntityModifierCell>();
            if (cell != null)
            {
                cell.OnHoverEnterEvent();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            var cell = GetComponent<EntityModifierCell>();
            if (cell != null)
            {
                cell.OnHoverExitEvent();
            }
        }
    }

    /// <summary>An attribute row's event-trigger entries: hover shows the armor (or damage) table, exit hides it.</summary>
    public class AttributeHoverEvents : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool Damage;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Attributes is found by walking up from the row, so the row must stay inside the
            // Attributes object.
            var attributes = GetComponentInParent<Attributes>();
            if (Damage)
            {
                attributes.DamageHoverEnter();
            }
            else
            {
                attributes.ArmorHoverEnter();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // The exit call is the same for the armor and damage rows.
            GetComponentInParent<Attributes>().AnyHoverExit();
        }
    }

    /// <summary>Places a panel's centre at a screen point when it starts.</summary>
    public class ScreenPlacement : MonoBehaviour
    {
        public Vector2 Position;

        private void Start()
        {
            // Position is read only at Start, so a later change to the field or to the screen size
            // does not move the panel.
            transform.position = Position;
        }
    }

    /// <summary>The engine's layout pass for a GridLayoutGroup: places the group's active children each frame.</summary>
    public class LayoutPass : MonoBehaviour
    {
        private void LateUpdate()
        {
            // GetComponent runs each frame and throws on an object without a GridLayoutGroup.
            var group = GetComponent<GridLayoutGroup>();
            // Runs in Unity's layout order: inputs first horizontally then vertically, then
            // placement horizontally then vertically. Because it runs every LateUpdate, added or
            // removed cells are placed without waiting for a layout rebuild to be marked.
            group.CalculateLayoutInputHorizontal();
            group.CalculateLayoutInputVertical();
            group.SetLayoutHorizontal();
            group.SetLayoutVertical();
        }
    }
}
