/*
 * Turns pointer hits and keyboard shortcuts into the current selection of game entities, and posts
 * a notification when that selection changes. Pointer callers go through Select or Preview:
 * GetHits gathers colliders, the private Select stages them in _allSelectables, and FilterSelected
 * picks one selectable type by priority and applies it to CurrentSelection according to
 * _selectMode. Update rebuilds _selectMode every frame from the Shift keys, so a Subtractive mode
 * set during staging lasts only until the next Update. Number keys store, extend and recall saved
 * groups in _shortcutGroups, and Tab, Escape and Return act on the current selection.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Entities.Buildings;
using Entities.Components;
using Entities.Elements;
using Services;
using UnityEngine;
using Utils;

namespace Control
{
    public class SelectionManager : MonoBehaviour
    {
        /// <summary>
        /// Key posted after every applied selection change, while the group key below is posted
        /// only when Tab moves to another group.
        /// </summary>
        public const string SelectionChangedNotification = "SelectionManager.SelectionUpdated";
        public const string SelectedGroupChangedNotification = "SelectionManager.SelectedGroupChangedNotification";
        
        /// <summary>
        /// Seconds since the last group recall. Update adds to it every frame and a recall resets
        /// it to zero, so two presses of the same digit within 0.5 s count as a double tap.
        /// </summary>
        private float _lastSelectionTime;
        private KeyCode _lastSelectionGroup;

        /// <summary>
        /// Lower number wins. When hits of several types are staged, FilterSelected and PreviewAll
        /// keep only the type with the smallest value, so units beat buildings and both beat
        /// anything else.
        /// </summary>
        private static readonly Dictionary<SelectableType, int> SelectablePriority = new Dictionary<SelectableType, int>
        {
            {SelectableType.LoyalUnit, 1},
            {SelectableType.LoyalBuilding, 2},
            {SelectableType.Other, 3}
        };

        /// <summary>
        /// Caps on the size of the whole current selection. FilterSelected checks them only for the
        /// two loyal types, and AddToShortcutGroup uses the unit cap for every group.
        /// </summary>
        private static readonly Dictionary<SelectableType, int> SelectableLimit = new Dictionary<SelectableType, int>
        {
            {SelectableType.LoyalUnit, 24},
            {SelectableType.LoyalBuilding, 24},
            {SelectableType.Other, 1}
        };

        /// <summary>
        /// Digit keys that double as group slots. Update walks them in this order and stops at the
        /// first one handled with Shift or Control.
        /// </summary>
        private static readonly KeyCode[] GroupShortcutKeys = new[]
        {
            KeyCode.Alpha0,
            KeyCode.Alpha1,
            KeyCode.Alpha2,
            KeyCode.Alpha3,
            KeyCode.Alpha4,
            KeyCode.Alpha5,
            KeyCode.Alpha6,
            KeyCode.Alpha7,
            KeyCode.Alpha8,
            KeyCode.Alpha9
        };
        
        /// <summary>
        /// Saved groups by digit key. Only RemoveFromShortcutGroups prunes them, so dead or
        /// destroyed members can remain until GetValidShorcutGroups filters them on read.
        /// </summary>
        private readonly Dictionary<KeyCode, List<Selectable>> _shortcutGroups = new Dictionary<KeyCode, List<Selectable>>();

        /// <summary>
        /// Hits staged by the private Select for the latest pointer query. Every query clears it
        /// first.
        /// </summary>
        private readonly List<Selectable> _allSelectables = new List<Selectable>();
        /// <summary>
        /// Clean replaces the selection, Additive extends or toggles it, and Subtractive removes
        /// from it. Update sets it, and the private Select can switch it.
        /// </summary>
        private SelectMode _selectMode = SelectMode.Clean;

        public readonly Selection CurrentSelection = new Selection();
        
        private static SelectionManager _default;
        /// <summary>
        /// Falls back to a scene search when Awake has not run yet or the stored instance has been
        /// destroyed, since Unity's null check treats destroyed objects as null.
        /// </summary>
        public static SelectionManager Default 
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<SelectionManager>();
                }
                return _default;
            }
        }
        
        public void Awake()
        {
            _default = this;
        }

        public void Update()
        {
            _lastSelectionTime += Time.deltaTime;

            if (InputManager.GetKeyUp(KeyCode.Tab) && CurrentSelection.Count > 0)
            {
                // Holding Left Shift steps backwards through the selected groups; otherwise it
                // steps forwards.
                CurrentSelection.MoveToNextOrPreviousGroup(! InputManager.GetKey(KeyCode.LeftShift));
                SelectedGroupChanged();
            }
            
            // The mode is rebuilt from the keyboard every frame, which also drops any Subtractive
            // mode left behind by a hover preview.
            _selectMode = SelectMode.Clean;
                
            if (InputManager.GetKeyAny(KeyCode.LeftShift) || InputManager.GetKeyAny(KeyCode.RightShift))
            {
                _selectMode = SelectMode.Additive;
            }

            // Escape only reaches selections the player controls. Receivers are optional, so
            // selectables without an OnEscapeWhenSelected handler ignore it.
            if (InputManager.GetKeyUp(KeyCode.Escape) && CurrentSelection.HasControl)
            {
                foreach (Selectable selectable in CurrentSelection.GetSelected())
                {
                    selectable.SendMessage("OnEscapeWhenSelected", SendMessageOptions.DontRequireReceiver);
                }
            }

            if (InputManager.GetKeyUp(KeyCode.Return))
            {
                // The camera follows the first member of the active group; nothing happens when
                // there is none.
                SelectGroup selectionGroup = CurrentSelection?.GetSelectGroup();
                Selectable selectable = selectionGroup?.Get().FirstOrDefault();

                if (selectable != null)
                {
                    MainCamera.Default.SetFollowingObject(selectable.GetEntity());
                }
            }
            
            // Each digit has three uses: Shift+digit appends the current selection to that group,
            // Control+digit replaces the group, and a plain press recalls it. The breaks stop the
            // loop, so a modifier press handles at most one digit per frame.
            foreach (KeyCode key in GroupShortcutKeys)
            {
                if (InputManager.GetKeyAny(KeyCode.LeftShift) || InputManager.GetKeyAny(KeyCode.RightShift))
                {
                    if (InputManager.GetKeyDown(key))
                    {
                        foreach (Selectable selectable in CurrentSelection.GetSelected())
                        {
                            // AddToShortcutGroup silently drops members already held and entries
                            // once the group holds the unit limit (24).
                            AddToShortcutGroup(selectable, key);
                        }
                        
                        break;
                    }
                }
                
                if (InputManager.GetKeyAny(KeyCode.LeftControl) || InputManager.GetKeyAny(KeyCode.RightControl))
                {
                    if (InputManager.GetKeyDown(key))
                    {
                        if (_shortcutGroups.ContainsKey(key))
                        {
                            _shortcutGroups.Remove(key);
                        }
                        
                        // ToList stores a new list, so later changes to the selection do not alter
                        // the saved group.
                        _shortcutGroups.Add(key, CurrentSelection.GetSelected().ToList());
                        
                        break;
                    }
                }

                // A recall needs a saved group for that key; pressing an unassigned digit does
                // nothing.
                if (!InputManager.GetKeyAny(KeyCode.LeftControl) && !InputManager.GetKeyAny(KeyCode.RightControl) && InputManager.GetKeyDown(key) && _shortcutGroups.ContainsKey(key))
                {
                    // A second press of the same digit within 0.5 s, for example 2 at 10.0 s and
                    // again at 10.3 s, centers the camera on the first member before reselecting.
                    if (_lastSelectionTime < 0.5f && key == _lastSelectionGroup)
                    {
                        Selectable selectable = _shortcutGroups[key].FirstOrDefault();

                        if (selectable != null)
                        {
                            MainCamera.Default.SetOnPosition(selectable.transform.position, false);
                        }
                    }
                    
                    _lastSelectionTime = 0.0f;
                    _lastSelectionGroup = key;
                    
                    // Select returns false for an empty group, and the selection then stays as it
                    // was.
                    if (Select(_shortcutGroups[key]))
                    {
                        // A recall selects the group even when it is already selected.
                        _selectMode = SelectMode.Clean;
                        // Because the mode is Clean, Filter deselects everything first, then adds
                        // group members up to the cap, keeping only the highest-priority type in
                        // the group.
                        Filter(false);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selectable from every group that holds it. Groups that end up empty stay in
        /// the dictionary.
        /// </summary>
        public void RemoveFromShortcutGroups(Selectable selectable)
        {
            foreach (KeyCode keyCode in _shortcutGroups.Keys)
            {
                if (_shortcutGroups[keyCode].Contains(selectable))
                {
                    _shortcutGroups[keyCode].Remove(selectable);
                }
            }
        }
        
        /// <summary>
        /// Creates the group on first use, so adding to an unassigned digit starts a new group.
        /// </summary>
        public void AddToShortcutGroup(Selectable selectable, KeyCode groupKey)
        {
            if (! _shortcutGroups.ContainsKey(groupKey))
            {
                _shortcutGroups.Add(groupKey, new List<Selectable>());
            }

            // The unit limit applies whatever the selectable type is; a member is held once.
            if (_shortcutGroups[groupKey].Count < SelectableLimit[SelectableType.LoyalUnit] && !_shortcutGroups[groupKey].Contains(selectable))
            {
                _shortcutGroups[groupKey].Add(selectable);
            }
        }

        /// <summary>
        /// Returns each digit whose group holds the selectable, or an empty list when none does.
        /// </summary>
        public List<KeyCode> GetShortcutGroups(Selectable selectable)
        {
            List<KeyCode> groups = new List<KeyCode>();
            
            foreach (KeyCode keyCode in _shortcutGroups.Keys)
            {
                if (_shortcutGroups[keyCode].Contains(selectable))
                {
                    groups.Add(keyCode);
                }
            }

            return groups;
        }

        /// <summary>
        /// Builds new lists holding only members that still exist and whose entity is alive. s !=
        /// null uses Unity's object check, so destroyed components are dropped too, and groups with
        /// no live member are left out.
        /// </summary>
        public Dictionary<KeyCode, List<Selectable>> GetValidShorcutGroups()
        {
            Dictionary<KeyCode, List<Selectable>> validShortcutGroups = new Dictionary<KeyCode, List<Selectable>>();
            
            foreach (KeyValuePair<KeyCode, List<Selectable>> shortcutGroup in _shortcutGroups)
            {
                List<Selectable> validList = shortcutGroup.Value
                    .Where(s => s != null && s.GetEntity() != null && s.GetEntity().IsAlive)
                    .ToList();

                if (validList.Count > 0)
                {
                    validShortcutGroups[shortcutGroup.Key] = validList;
                }
            }

            return validShortcutGroups;
        }
        
        /// <summary>
        /// Replaces all groups with the given ones, and a null argument just clears them. The
        /// caller's list instances are stored as they are, so both sides share them.
        /// </summary>
        public void SetShortcutGroups(Dictionary<KeyCode, List<Selectable>> shortcutGroups)
        {
            _shortcutGroups.Clear();
            
            if (shortcutGroups != null)
            {
                foreach (KeyValuePair<KeyCode, List<Selectable>> shortcutGroup in shortcutGroups)
                {
                    _shortcutGroups[shortcutGroup.Key] = shortcutGroup.Value;
                }
            }
        }
        
        /// <summary>
        /// Payload for both notifications. NoAudio is passed through from callers, and
        /// DeselectSingle always sets it to true.
        /// </summary>
        public class SelectionChangedParameters
        {
            public readonly Selection CurrentSelection;
            public readonly bool NoAudio;

            public SelectionChangedParameters(Selection currentSelection)
            {
                CurrentSelection = currentSelection;
                NoAudio = false;
            }
            
            public SelectionChangedParameters(Selection currentSelection, bool noAudio)
            {
                CurrentSelection = currentSelection;
                NoAudio = noAudio;
            }
        }

        /// <summary>
        /// HasControl follows the type that was applied, not a scan of the contents, so only loyal
        /// units or buildings grant control. The selection is sorted before listeners see it.
        /// </summary>
        private void SelectionChanged(SelectableType selectableType, bool noAudio = false)
        {
            CurrentSelection.HasControl = selectableType == SelectableType.LoyalBuilding || selectableType == SelectableType.LoyalUnit;
            CurrentSelection.SortByPower();

            NotificationCenter.Default.PostNotification(SelectionChangedNotification, this, new SelectionChangedParameters(CurrentSelection, noAudio));
        }

        private void SelectedGroupChanged()
        {
            NotificationCenter.Default.PostNotification(SelectedGroupChangedNotification, this, new SelectionChangedParameters(CurrentSelection));
        }

        /// <summary>
        /// Counts the whole selection, not just this type, so in Additive mode existing members use
        /// up the cap. With 20 selected, a box over 10 more units adds only 4.
        /// </summary>
        private bool IsLimitReached(SelectableType selectableType)
        {
            return CurrentSelection.GetSelected().Count() >= SelectableLimit[selectableType];
        }

        public void Deselect()
        {
            DeselectInner();
        }
        
        /// <summary>
        /// Clears each item's own flag before emptying the list, without posting anything; callers
        /// post afterwards.
        /// </summary>
        private void DeselectInner()
        {
            foreach (Selectable selectable in CurrentSelection.GetSelected())
            {
                selectable.Deselect();
            }
            
            CurrentSelection.Clear();
        }

        /// <summary>
        /// Posts with noAudio set, and only when the item was actually selected.
        /// </summary>
        public void DeselectSingle(Selectable selectable)
        {
            if (DeselectSingleInner(selectable))
            {
                SelectionChanged(selectable.GetSelectableType(), true);
            }
        }
        
        private bool DeselectSingleInner(Selectable selectable)
        {
            if (selectable.IsSelected())
            {
                selectable.Deselect();
                CurrentSelection.Remove(selectable);
                
                return true;
            }

            return false;
        }

        public void SelectSingle(Selectable selectable)
        {
            if (SelectSingleInner(selectable))
            {
                SelectionChanged(selectable.GetSelectableType());
            }
        }

        /// <summary>
        /// Adds only when the item is not yet selected and the selection accepts it. It reports
        /// whether anything changed so callers can skip the notification.
        /// </summary>
        private bool SelectSingleInner(Selectable selectable)
        {
            if (!selectable.IsSelected() && CurrentSelection.CanAddSelectable(selectable))
            {
                selectable.Select();
                CurrentSelection.Add(selectable);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Click with toggle: Clean (or the Subtractive a hover preview leaves) replaces the selection
        /// with this one item, Shift toggles it in or out. Always posts a notification, even when
        /// nothing changed.
        /// </summary>
        public void SwitchSingle(Selectable selectable)
        {
            switch (_selectMode)
            {
                case SelectMode.Subtractive:
                case SelectMode.Clean:
                    DeselectInner();
                    SelectSingleInner(selectable);

                    break;
                case SelectMode.Additive:

                    if (selectable.IsSelected())
                    {
                        DeselectSingleInner(selectable);
                    }
                    else
                    {
                        SelectSingleInner(selectable);
                    }

                    break;
            }

            SelectionChanged(selectable.GetSelectableType());
        }

        /// <summary>
        /// Box select: stages every hit and then filters. An empty box leaves the selection alone
        /// and posts nothing.
        /// </summary>
        public void Select(Bounds bounds)
        {
            if (Select(GetHits(bounds)))
            {
                Filter(false);
            }
        }

        /// <summary>
        /// Point select. If exactly one selectable is under the point, the bounds are non-empty and
        /// it is not a building under construction, every hit in the bounds whose entity has the
        /// same runtime type is staged. A Control-click on one unit with the camera bounds
        /// therefore selects every unit of that class on screen; otherwise only the first hit under
        /// the point is staged.
        /// </summary>
        public void Select(Vector2 position, Bounds bounds, bool noAudio)
        {
            var hits = GetHits(position).ToList();

            if (hits.Count == 1 && bounds.extents != Vector3.zero && !(hits[0].GetEntity() is BuildingConstruction))
            {
                var moreHits = GetHits(bounds).Where(x => x.GetEntity().GetType() == hits.First().GetEntity().GetType());
                
                if (Select(moreHits))
                {
                    Filter(noAudio);
                }
            }
            else if (Select(hits, true))
            {
                Filter(noAudio);
            }
        }

        /// <summary>
        /// Applies the staged hits and always posts, even when FilterSelected found nothing to
        /// select.
        /// </summary>
        private void Filter(bool noAudio)
        {
            SelectableType selectableType = FilterSelected();
            SelectionChanged(selectableType, noAudio);
        }

        /// <summary>
        /// Stages hits as a selection would but only marks them, leaving CurrentSelection
        /// unchanged, though staging may still switch _selectMode to Subtractive.
        /// </summary>
        public void Preview(Bounds bounds)
        {
            Select(GetHits(bounds));
            PreviewAll();
        }

        public void Preview(Vector2 position)
        {
            Select(GetHits(position), true);
            PreviewAll();
        }
        
        private void PreviewAll()
        {
            // When every hovered item is already selected, staging set Subtractive, and no preview
            // is shown.
            if (_selectMode == SelectMode.Subtractive)
            {
                return;
            }
            
            SelectableType selectableType = SelectableType.Other;
            
            // Uses the same type choice as FilterSelected, but previews every staged item of that
            // type, including those CanBeSelected rejects.
            Selectable first = _allSelectables.Where(selectable => selectable.CanBeSelected())
                .OrderBy(x => SelectablePriority[x.GetSelectableType()])
                .FirstOrDefault();
                
            if (first != null)
            {
                selectableType = first.GetSelectableType();
            }
                
            foreach (Selectable selectable in _allSelectables)
            {
                if (selectable.GetSelectableType() == selectableType)
                {
                    selectable.Preview();
                }
            }
        }
        
        /// <summary>
        /// Returns colliders on the selectable mask that carry a Select component, mapped to its
        /// Selectable in the order Physics2D returns them.
        /// </summary>
        private static IEnumerable<Selectable> GetHits(Vector2 position)
        {
            return Physics2D.OverlapPointAll(position, Mask.Selectable.GetMask()).Where(x => x.GetComponent<Select>() != null).Select(x => x.GetComponent<Select>().Selectable);
        }
        
        private static IEnumerable<Selectable> GetHits(Bounds bounds)
        {
            return Physics2D.OverlapBoxAll(bounds.center, bounds.size, 0.0f, Mask.Selectable.GetMask()).Where(x => x.GetComponent<Select>() != null).Select(x => x.GetComponent<Select>().Selectable);
        }
        
        /// <summary>
        /// Chooses the highest-priority type among staged hits that can be selected; three units
        /// and a building give LoyalUnit. It then applies only hits of that type, and returns Other
        /// without touching the selection when nothing is staged or nothing can be selected.
        /// </summary>
        private SelectableType FilterSelected()
        {
            if (_allSelectables.Count == 0)
            {
                return SelectableType.Other;
            }

            SelectableType selectableType = SelectableType.Other;
            
            Selectable first = _allSelectables.Where(selectable => selectable.CanBeSelected())
                .OrderBy(x => SelectablePriority[x.GetSelectableType()])
                .FirstOrDefault();
                
            if (first != null)
            {
                selectableType = first.GetSelectableType();
            }
                
            List<Selectable> filteredSelectables = _allSelectables.Where(
                selectable => selectable.GetSelectableType() == selectableType && selectable.CanBeSelected())
                .ToList();

            if (filteredSelectables.Count == 0)
            {
                return SelectableType.Other;
            }

            // Clean replaces the selection, while Additive and Subtractive keep the existing
            // members.
            if (_selectMode == SelectMode.Clean)
            {
                DeselectInner();
            }
            
            if (selectableType == SelectableType.LoyalBuilding || selectableType == SelectableType.LoyalUnit)
            {
                // Loyal hits are applied one by one until the cap is reached; in Subtractive mode
                // the same loop removes them instead.
                foreach (Selectable selectable in filteredSelectables)
                {
                    if (IsLimitReached(selectableType))
                    {
                        break;
                    }
                    
                    if (_selectMode == SelectMode.Subtractive)
                    {
                        DeselectSingleInner(selectable);
                    }
                    else
                    {
                        SelectSingleInner(selectable);
                    }
                }
            }
            else
            {
                // Any other type selects only one item, the first staged hit of that type.
                SelectSingleInner(filteredSelectables.First());
            }

            return selectableType;
        }

        /// <summary>
        /// Stages hits for FilterSelected or PreviewAll, with first keeping only the first hit as a
        /// point click needs. It returns false when there are no hits, leaving _allSelectables
        /// empty.
        /// </summary>
        private bool Select(IEnumerable<Selectable> selectables, bool first = false)
        {
            _allSelectables.Clear();
            Selectable[] sel = selectables.ToArray();
            
            if (!sel.Any())
            {
                return false;
            }
            
            // Clicking or boxing only items that are already selected turns a Clean action into
            // removing those items.
            if (sel.All(selectable => CurrentSelection.Contains(selectable)) && _selectMode == SelectMode.Clean)
            {
                _selectMode = SelectMode.Subtractive;
            }
            
            foreach (Selectable selectable in sel)
            {
                _allSelectables.Add(selectable);

                if (first)
                {
                    break;
                }
            }

            return true;
        }
    }
}
