/*
 * Checkable filter entries for status classes: a placeholder entry with id -1 comes first, then
 * one entry per class in the data context. A helper tests whether a list is uniformly checked.
 */
using System.Collections.Generic;
using System.Linq;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Events.Misc
{
  public class FilterClassItem : Tin.Core.ModelBase
  {
    private bool _isChecked;

    public string Name { get; }

    public int Id { get; }

    public bool IsChecked
    {
      get { return _isChecked; }
      set
      {
        if (_isChecked == value) return;
        _isChecked = value;
        OnPropertyChanged(nameof(IsChecked));
      }
    }

    public FilterClassItem(string name, int id)
    {
      Name = name;
      Id = id;
    }

    public static BindableCollection<FilterClassItem> CreateCollection(IInfrastructure infr)
    {
      BindableCollection<FilterClassItem> items = new BindableCollection<FilterClassItem>();
      items.Add(new FilterClassItem("<не указан>", -1));
      items.AddRange(infr.DataContext.TmStatusesClasses.Select(cl => new FilterClassItem(cl.Value.Name, cl.Value.Id)));
      return items;
    }

    /// <summary>
    /// True for null, for any two-item list, or when every item matches the first item's check
    /// state. An empty list also gives true, because All has nothing to test.
    /// </summary>
    public static bool IsAllTheSameOfCheck(IList<FilterClassItem> items)
    {
      return items == null
        || items.Count == 2 // na + unknown
        || items.All(i => i.IsChecked == items[0].IsChecked);
    }
  }
}
