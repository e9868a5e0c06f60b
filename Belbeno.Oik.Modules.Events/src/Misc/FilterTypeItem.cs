/*
 * Represents one event type as a checkable filter row. CreateCollection builds the rows in the
 * same seven-entry order as AckTypeItem, and two helpers check whether a list is uniform or
 * entirely set to a given value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Caliburn.Micro;

using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Events.Misc
{
	public class FilterTypeItem : PropertyChangedBase
	{
		private bool _isChecked;

        public string Name { get; }
        public TmEventTypes Type { get; }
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

        public FilterTypeItem(string name, TmEventTypes type)
        {
	        Name = name;
            Type = type;
        }

	    public static BindableCollection<FilterTypeItem> CreateCollection()
		{
			// The final row's Type combines the TmEvents and UserActions bits, so code reading
			// Type gets both flags from that one checkbox.
			var result = new BindableCollection<FilterTypeItem>
			{
				new(TmEventTypes.Information.GetDescription(), TmEventTypes.Information),
				new(TmEventTypes.Deviation.GetDescription(), TmEventTypes.Deviation),
				new(TmEventTypes.Warning.GetDescription(), TmEventTypes.Warning),
				new(TmEventTypes.Alarm.GetDescription(), TmEventTypes.Alarm),
				new(TmEventTypes.Emergency.GetDescription(), TmEventTypes.Emergency),
				new(TmEventTypes.Fault.GetDescription(), TmEventTypes.Fault),
				new(TmEventTypes.TmEvents.GetDescription(), TmEventTypes.TmEvents | TmEventTypes.UserActions),
			};
			return result;
		}

		public static bool IsAllTheSameOfCheck(IList<FilterTypeItem>? items)
        {
			// Returns true for a null list, for a list of exactly two items, or when every item
			// matches the first one's check. An empty list gives true without indexing.
			return items == null || items.Count == 2 || items.All(i => i.IsChecked == items[0].IsChecked);
        }

        public static bool IsAllTheValueOfCheck(IList<FilterTypeItem> items, bool value)
        {
            // An empty list returns true for either value.
            return items.All(item => item.IsChecked == value);
        }
    }
}
