/*
 * Represents one user-action category as a checkable filter row. CreateCollection builds a row for
 * each distinct TmUserActionCategory value except None, and IsAllTheSameOfCheck reports whether a
 * list's check states are uniform.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Caliburn.Micro;

using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Events.Misc
{
    public class FilterCategoryItem : PropertyChangedBase
    {
        private bool _isChecked;

        public string Name { get; }
        public TmUserActionCategory Category { get; }
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;

                _isChecked = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        public FilterCategoryItem(string name, TmUserActionCategory category)
        {
            Name = name;
            Category = category;
        }

        public static BindableCollection<FilterCategoryItem> CreateCollection()
        {
            // Enum.GetValues returns an entry per name, so Distinct drops aliases that share a
            // value. The rows keep the order GetValues returns.
            var raw = (TmUserActionCategory[])Enum.GetValues(typeof(TmUserActionCategory));
            var result = new BindableCollection<FilterCategoryItem>(
                raw.Distinct().Where(cat => cat != TmUserActionCategory.None)
                    .Select(cat => new FilterCategoryItem(cat.GetDescription(), cat)));
            return result;
        }

        public static bool IsAllTheSameOfCheck(IList<FilterCategoryItem>? items)
        {
            // Returns true for a null list, for a list of exactly two items, or when every item's
            // check equals the first item's. An empty list also gives true, because All never
            // evaluates items[0].
            return items == null || items.Count == 2 || items.All(i => i.IsChecked == items[0].IsChecked);
        }
    }
}
