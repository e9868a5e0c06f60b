/*
 * Represents one event importance level as a checkable filter row that raises PropertyChanged only
 * on real changes. CreateCollection builds the four levels from Critical down to NotImportant,
 * each labelled by its description, and IsAllTheSameOfCheck reports whether a list's check states
 * are uniform.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Events.Misc
{
    public class FilterImportanceItem : PropertyChangedBase
    {
        private bool _isChecked;

        public string Name { get; }
        public TmEventImportances Importance { get; }
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Skipping an equal value keeps redundant change notifications from reaching
                // bindings.
                if (_isChecked == value)
                    return;

                _isChecked = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        public FilterImportanceItem(string name, TmEventImportances importance)
        {
            Name = name;
            Importance = importance;
        }

        public static BindableCollection<FilterImportanceItem> CreateCollection()
        {
            var result = new BindableCollection<FilterImportanceItem>
            {
                new(TmEventImportances.Critical.GetDescription(), TmEventImportances.Critical),
                new(TmEventImportances.Major.GetDescription(), TmEventImportances.Major),
                new(TmEventImportances.Normal.GetDescription(), TmEventImportances.Normal),
                new(TmEventImportances.NotImportant.GetDescription(), TmEventImportances.NotImportant),
            };
            return result;
        }

        public static bool IsAllTheSameOfCheck(IList<FilterImportanceItem>? items)
        {
            // Returns true for a null list, for a list of exactly two items, or when every item's
            // IsChecked equals the first item's. An empty list gives true without reading
            // items[0].
            return items == null || items.Count == 2 || items.All(i => i.IsChecked == items[0].IsChecked);
        }
    }
}
