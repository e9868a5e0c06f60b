/*
 * Represents one checkable event tag option in a filter list, and builds the full list from the
 * tags in the infrastructure data context.
 */
using System.Collections.Generic;
using System.Linq;
using AppBaseNs.Interfaces;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Events.Misc
{
	public class FilterEventTagItem : Tin.Core.ModelBase
	{
		private bool _isChecked;

		public string Name { get; }

		public System.Guid Id { get; }

		public bool IsChecked
		{
			get { return _isChecked; }
			set
			{
				if (_isChecked == value) return;
				_isChecked = value;
				OnPropertyChanged(() => IsChecked);
			}
		}

		public FilterEventTagItem(string name, System.Guid id)
		{
			Name = name;
			Id = id;
		}

		public static BindableCollection<FilterEventTagItem> CreateCollection(IInfrastructure infr)
		{
			var collection = new BindableCollection<FilterEventTagItem>();
			// Tags are listed by OrderIx; each item keeps the tag Id so a checked item can be
			// mapped back to its tag.
			collection.AddRange(
				infr.DataContext.EventTags.Values
					.OrderBy(t => t.OrderIx)
					.Select(cl => new FilterEventTagItem($"Указан тег \"{cl.Name}\"", cl.Id)));
			return collection;
		}

		public static bool IsAllTheSameOfCheck(IList<FilterEventTagItem> items)
		{
			// Returns true for null, for one item, or when all items share a check state; an empty
			// list also gives true, because All never reaches items[0]. Example: [true, true,
			// false] gives false.
			return items == null || items.Count == 1 || items.All(i => i.IsChecked == items[0].IsChecked);
		}
	}
}
