/*
 * Generic selection dialog over a map of integer ids to names. Assigning Values rebuilds
 * DialogItems and selects the first entry. The selection is mirrored into Value, which holds the
 * item's Id or -1 when nothing is selected. SetOptions loads values, empties the filter, sets
 * filter visibility and then applies a matching default. OK requires a selection with a
 * non-negative Value.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core;

#endregion

namespace AppBaseNs.Ui.Dialogs
{
	[Export(typeof (ISelectDialog))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class SelectDialogViewModel : DialogBase, ISelectDialog
	{
		/// <summary>
		/// Id of the selected item, or -1 when there is no selection.
		/// </summary>
		private int _value;
		private Dictionary<int, string> _values;
		private SelectDialogItem _selectedDialogItem;
		private bool _isFilterVisible;
		private string _filterName;

		#region DialogBase

		public override DialogOptions GetDialogOptions()
		{
			return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenEnter = true };
		}

		#endregion

		#region ViewModel Properties

		public IObservableCollection<SelectDialogItem> DialogItems { get; } = new BindableCollection<SelectDialogItem>();

		public int Value { get => _value; set => this.SetPropertyValue(ref _value, value); }
		public Dictionary<int, string> Values
		{
			get => _values;
			set
			{
				this.SetPropertyValue(ref _values, value);
				DialogItems.Clear();
				DialogItems.AddRange(_values.Select(kvp => new SelectDialogItem(kvp.Key, kvp.Value)));
				// An empty map yields null here, so Value becomes -1 and OK is disabled.
				SelectedDialogItem = DialogItems.ElementAtOrDefault(0);
			}
		}

		public ICollectionView DialogItemsView { get; }

		public SelectDialogItem SelectedDialogItem
		{
			get => _selectedDialogItem;
			set
			{
				this.SetPropertyValue(ref _selectedDialogItem, value);
				// Selecting item (5, "A") sets Value to 5; clearing the selection sets it to -1.
				Value = _selectedDialogItem?.Id ?? -1;
				NotifyOfPropertyChange(() => CanDoOk);
			}
		}

		public bool IsFilterVisible
		{
			get => _isFilterVisible;
			set
			{
				this.SetPropertyValue(ref _isFilterVisible, value);
			}
		}

		public string FilterName
		{
			get => _filterName;
			set
			{
				this.SetPropertyValue(ref _filterName, value);
				DialogItemsView.Refresh();
				// Refresh reruns the filter, then the first visible item is selected, or null if
				// none matches.
				SelectedDialogItem = DialogItemsView.Cast<SelectDialogItem>().FirstOrDefault();
			}
		}
		#endregion

		#region Constructor

		public SelectDialogViewModel()
		{
			DialogItemsView = CollectionViewSource.GetDefaultView(DialogItems);
			DialogItemsView.Filter = DoFilterItemsView;
		}

		#endregion

		#region ISelectDialog Implementation

		public ISelectDialog SetOptions(SelectDialogOptions options)
		{
			Content = options.Content;
			OkButtonContent = options.OkButtonContent ?? "ОК";
			CancelButtonContent = options.CancelButtonContent ?? "Отмена";
			Values = options.Values;

			// Must run after Values so the filter and first-item selection apply to the new items,
			// and before the default so that it wins.
			FilterName = string.Empty;
			IsFilterVisible = options.IsFilterVisible;

			if (options.DefaultValue != null)
			{
				SetDefaultValue(options.DefaultValue.Value);
			}

			return this;
		}

		#endregion

		#region Implementation

		private bool DoFilterItemsView(object obj)
		{
			if (obj is not SelectDialogItem selectDialogItem) return false;
			// Case-insensitive substring match on Name; an empty filter shows every item.
			return string.IsNullOrEmpty(FilterName) || selectDialogItem.Name.ContainsIgnoreCase(FilterName);
		}

		private void SetDefaultValue(int value)
		{
			var selectedDialogItem = DialogItems.FirstOrDefault(i => i.Id == value);
			if (selectedDialogItem != null)
			{
				SelectedDialogItem = selectedDialogItem;
			}
		}

		#endregion

		#region DocumentBase Implementation

		/// <summary>
		/// An item with Id -3 can be selected but still leaves OK disabled, because Value is then
		/// -3.
		/// </summary>
		public bool CanDoOk => SelectedDialogItem != null && Value >= 0;

		#endregion
	}

	/// <summary>
	/// Immutable id and display name pair built from one map entry.
	/// </summary>
	public class SelectDialogItem
	{
		public int Id { get; }
		public string Name { get; }

		public SelectDialogItem(int id, string name)
		{
			Id = id;
			Name = name;
		}
	}
}
