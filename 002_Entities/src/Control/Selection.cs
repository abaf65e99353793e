/*
 * Holds the current selection of selectables, the type shared by its members and an active group
 * of members with the same entity name. Add and Remove keep the active group in step with the
 * list. SortByPower orders by power and then by name, and picks the first group.
 * MoveToNextOrPreviousGroup cycles through the distinct names in list order. GetSelectGroup falls
 * back to a temporary group when all members share one name.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Components;

namespace Control
{
  public class Selection
  {
    private readonly List<Entities.Components.Selectable> _selectables = new List<Entities.Components.Selectable>();

    private SelectGroup _selectGroup;
    /// <summary>
    /// Set by the first Add into an empty selection and not reset by Clear.
    /// </summary>
    private SelectableType _selectableType;

    internal Selection()
    {
      Clear();
    }

    public SelectableType SelectableType
    {
      get { return _selectableType; }
    }

    public bool HasControl { get; internal set; }

    public bool AllNeutral
    {
      get { return _selectables.Count > 0 && _selectables.All(s => (s.GetEntity().GetComponent<Loyal>() == null)); }
    }

    public int Count
    {
      get { return _selectables.Count; }
    }

    public bool CanAddSelectable(Entities.Components.Selectable selectable)
    {
      // An empty selection accepts any type; otherwise the type must match the first member's.
      return _selectables.Count == 0 || SelectableType == selectable.GetSelectableType();
    }

    internal void Clear()
    {
      _selectables.Clear();
      _selectGroup = null;
      HasControl = false;
    }

    internal void SortByPower()
    {
      List<Entities.Components.Selectable> sorted = _selectables.OrderByDescending(s => s.GetEntity().Power).ThenBy(s => s.GetEntity().Name).ToList();
      _selectables.Clear();
      _selectables.AddRange(sorted);
      // Example: powers 5, 9, 9 with names B, C, A order as A(9), C(9), B(5), and the active group
      // becomes A.
      if ((_selectGroup == null) && (_selectables.Count > 0))
      {
        MoveToNextOrPreviousGroup(true);
      }
    }

    internal bool Contains(Entities.Components.Selectable selectable)
    {
      return _selectables.Contains(selectable);
    }

    internal void Add(Entities.Components.Selectable selectable)
    {
      if (_selectables.Count == 0)
      {
        _selectableType = selectable.GetSelectableType();
      }

      if (_selectables.Contains(selectable))
      {
        return;
      }
      _selectables.Add(selectable);
      if ((_selectGroup != null) && (selectable.GetEntity().Name == _selectGroup.Name))
      {
        _selectGroup.Add(selectable);
      }
    }

    internal void Remove(Entities.Components.Selectable selectable)
    {
      if (!_selectables.Contains(selectable))
      {
        return;
      }
      _selectables.Remove(selectable);
      if ((_selectGroup == null) || (selectable.GetEntity().Name != _selectGroup.Name))
      {
        return;
      }
      _selectGroup.Remove(selectable);
      // The group is dropped only once the whole selection is empty, not when the group alone runs
      // out of members.
      if (_selectables.Count == 0)
      {
        _selectGroup = null;
      }
    }

    internal void MoveToNextOrPreviousGroup(bool next)
    {
      var e = _selectables.Select(x => x.GetEntity().Name).Distinct().ToList();

      if (_selectGroup == null)
      {
        // Throws on an empty selection; SortByPower and the Tab key guard this by checking Count.
        _selectGroup = SelectGroupNamed(e.First());
      }
      else
      {
        if (!next)
          e.Reverse();
        // Example: with names A, B, C and group B, moving forward gives C and moving backward
        // gives A.
        string str = e.SkipWhile(x => x != _selectGroup.Name).Skip(1).FirstOrDefault();
        if (str == null)
        {
          // Past the last name (or the current group no longer present) wraps to the first, or the
          // last when going backward (the list is already reversed then).
          str = e.First();
        }
        _selectGroup = SelectGroupNamed(str);
      }
    }

    private SelectGroup SelectGroupNamed(string groupName)
    {
      List<Entities.Components.Selectable> list = _selectables.Where(x => x.GetEntity().Name == groupName).ToList();
      return new SelectGroup(groupName, list);
    }

    public IEnumerable<Entities.Components.Selectable> GetSelected()
    {
      return _selectables.AsReadOnly();
    }

    public SelectGroup GetSelectGroup()
    {
      if (_selectGroup == null)
      {
        // Only this case builds a group without storing it; an empty selection has zero distinct
        // names and returns null.
        if (_selectables.Select(x => x.GetEntity().Name).Distinct().Count() == 1)
        {
          return SelectGroupNamed(_selectables.First().GetEntity().Name);
        }
      }

      return _selectGroup;
    }
  }
}
