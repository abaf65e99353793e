/*
 * Fills three hero slots and refills them when the hero manager posts its hero-list-changed
 * notification. Slots first follow the player's allowed hero products by index, each paired with
 * the living managed hero whose ID matches the product. Slots past the end of that list take the
 * player's other living loyal heroes in order. F1 to F3 and clicks select a slot's hero, and a
 * click can instead use the hero as the target of a pending ability.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Configuration;
using Configuration.Product;
using Control;
using Entities;
using Entities.Components;
using Services;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Utils;

namespace UI.BottomPanel.HeroesPanel
{
    public class HeroesPanel : MonoBehaviour
    {
        private const int HeroesLimit = 3;

        [SerializeField]
        private GameObject _cellPrefab;

        private readonly List<HeroesPanelCell> _heroCells = new List<HeroesPanelCell>();

        private void Awake()
        {
            _heroCells.Clear();
            for (int i = 0; i < HeroesLimit; i++)
            {
                var go = Instantiate(_cellPrefab);
                go.name = _cellPrefab.name;

                go.transform.SetParent(transform);

                var component = go.GetComponent<HeroesPanelCell>();
                component.OnHeroClickDelegates += OnHeroClick;
                component.SetHero(null, null, null);

                _heroCells.Add(component);
            }

            NotificationCenter.Default.AddObserver(OnHeroListChangedNotification, "HeroManager.HeroListChangedNotification");
        }

        private void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnHeroListChangedNotification, null);
        }

        void OnHeroListChangedNotification(Notification notification)
        {
            PopulateHeroes();
        }

        private void Update()
        {
            // Each key acts only when its slot actually holds a hero.
            if (InputManager.GetKeyDown(KeyCode.F1) && _heroCells[0].HasHero)
            {
                Select(_heroCells[0].GetSelectable());
            }

            if (InputManager.GetKeyDown(KeyCode.F2) && _heroCells[1].HasHero)
            {
                Select(_heroCells[1].GetSelectable());
            }

            if (InputManager.GetKeyDown(KeyCode.F3) && _heroCells[2].HasHero)
            {
                Select(_heroCells[2].GetSelectable());
            }
        }

        private void PopulateHeroes()
        {
            var player = PlayerManager.Default.GetActive();
            var heroes = player.AllowdHeroes;
            // These are living loyal heroes whose ID matches no allowed product. They fill only
            // the slots left over after the allowed products.
            var allAliveHeroes = player.GetLoyals<Heroic>()
                                       .Where(heroic => heroic.GetEntity().IsAlive && heroes.All(hp => hp.ID != heroic.GetEntity().ID))
                                       .ToList();

            var j = 0;
            for (var i = 0; i < _heroCells.Count; i++)
            {
                // For example, with one allowed product and two extra heroes, slot 0 shows the
                // product and slots 1 and 2 show the extra heroes in order.
                var heroProduct = i < heroes.Count ? heroes[i] : null;
                Heroic heroic = null;
                if (heroProduct != null)
                {
                    // If the product's hero is dead or not yet produced, heroic stays null but the
                    // slot still shows the product's icon.
                    heroic = HeroManager.Default.GetManagedEntities().FirstOrDefault(h => h.GetEntity().ID == heroProduct.ID && h.GetEntity().IsAlive);
                }

                if (heroProduct == null && j < allAliveHeroes.Count)
                {
                    heroic = allAliveHeroes[j];
                    j++;
                }

                // A product icon takes priority over the hero's own icon. A slot with neither gets
                // a null icon.
                var icon = heroProduct != null ? heroProduct.IconConfig : heroic != null ? heroic.GetEntity().Icon : null;
                _heroCells[i].SetHero(icon, heroic, player);
            }
        }

        /// <summary>
        /// When an ability is pending, the click interacts with the hero instead of selecting it.
        /// In the default setup this takes a right click; otherwise it takes a left click. Any
        /// other click selects the hero.
        /// </summary>
        private void OnHeroClick(Heroic heroic, PointerEventData.InputButton button)
        {
            if (heroic == null)
            {
                return;
            }

            var selectable = heroic.GetComponent<Selectable>();
            if (AbilityGroupManager.Default.HasAbility() && ((AbilityGroupManager.Default.IsDefaultSetup() && button == PointerEventData.InputButton.Right) ||
                                                             (!AbilityGroupManager.Default.IsDefaultSetup() && button == PointerEventData.InputButton.Left)))
            {
                MainCamera.Default.GetComponent<InteractionControl>().Interact(selectable);
                return;
            }

            Select(selectable);
        }

        /// <summary>
        /// If the hero is already the only selected object, the camera moves to it instead.
        /// Otherwise it becomes the single selection.
        /// </summary>
        private static void Select(Selectable selectable)
        {
            if (selectable == null)
            {
                return;
            }

            if (selectable.IsSelected() && SelectionManager.Default.CurrentSelection.Count == 1)
            {
                MainCamera.Default.SetOnPosition(selectable.transform.position, false);
            }
            else
            {
                SelectionManager.Default.SwitchSingle(selectable);
            }
        }
    }
}
