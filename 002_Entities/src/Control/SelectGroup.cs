/*
 * A named set of selectables with no duplicates, exposed read-only through Get. It keeps the list
 * it is given rather than a copy, so Selection passes a fresh filtered list each time it builds
 * one.
 */
using System.Collections.Generic;

namespace Control
{

  public class SelectGroup
  {
    public readonly string Name;
    private readonly List<Entities.Components.Selectable> _selectables;

    public SelectGroup(string name, List<Entities.Components.Selectable> selectables)
    {
      Name = name;
      _selectables = selectables;
    }

    public bool Contains(Entities.Components.Selectable selectable)
    {
      return _selectables.Contains(selectable);
    }

    public void Add(Entities.Components.Selectable selectable)
    {
      // Adding a member already present does nothing.
      if (!_selectables.Contains(selectable))
      {
        _selectables.Add(selectable);
      }
    }

    public void Remove(Entities.Components.Selectable selectable)
    {
      if (_selectables.Contains(selectable))
      {
        _selectables.Remove(selectable);
      }
    }

    public IEnumerable<Entities.Components.Selectable> Get()
    {
      return _selectables.AsReadOnly();
    }
  }

}
