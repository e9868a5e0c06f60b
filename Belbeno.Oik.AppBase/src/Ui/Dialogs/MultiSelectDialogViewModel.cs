/*
 * View model for a dialog where the user ticks any number of items from an id-to-name list.
 * SetOptions loads the items and their default ticks, then resets the filter. DialogItemsView is
 * the default collection view over DialogItems and hides items whose Name does not contain
 * FilterName, ignoring case; every FilterName change refreshes it. SelectAll and UnselectAll act
 * only on visible items, while SelectedValues returns the ids of every ticked item, hidden or not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;

using Telerik.Windows.Data;

using Caliburn.Micro;

using AppBaseNs.Interfaces;
using Tin.Core;
using System.Windows.Data;
using Belbeno.Oik.Utils;
using System.Xml.Schema;

namespace AppBaseNs.Ui.Dialogs
{
	[Export(typeof(IMultiSelectDialog)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class MultiSelectDialogViewModel : DialogBase, IMultiSelectDialog
	{
		public IObservableCollection<MultiSelectDialogItem> DialogItems { get; } = new BindableCollection<MultiSelectDialogItem>();

		public ICollectionView DialogItemsView { get; }

		private string _filterName;
		public string FilterName
		{
			get { return _filterName; }
			set
            {
				this.SetPropertyValue(ref _filterName, value);
				// Refresh re-runs DoFilterItemsView over every item; without it the view keeps the
				// result of the previous filter text.
				DialogItemsView.Refresh();
			}
		}

		private bool _isFilterVisible;
		public bool IsFilterVisible
		{
			get { return _isFilterVisible; }
			set { this.SetPropertyValue(ref _isFilterVisible, value); }
		}
		public ICollection<int> SelectedValues
		{
			get
			{
				return DialogItems.Where(item => item.IsChecked).Select(item => item.Id).ToList();
			}
		}

        public MultiSelectDialogViewModel()
            : base()
        {
			// The default view is the one WPF uses when DialogItems is bound directly, so the
			// filter set here is what such a binding shows.
			DialogItemsView = CollectionViewSource.GetDefaultView(DialogItems);
			DialogItemsView.Filter = DoFilterItemsView;
		}

        public override DialogOptions GetDialogOptions()
        {
			return new DialogOptions(DialogHeaderType.NormalHeader, false) { CloseWhenEnter=true};
        }

		public IMultiSelectDialog SetOptions(MultiSelectDialogOptions options)
		{
			Content = options.Content;
			OkButtonContent = options.OkButtonContent ?? "ОК";
			CancelButtonContent = options.CancelButtonContent ?? "Отмена";
			IsFilterVisible = options.IsFilterVisible;
			DialogItems.Clear();
			// A null DefaultValues leaves every item unticked. For example, Values {1:"A", 2:"B"}
			// with DefaultValues {2} gives A unticked and B ticked.
			DialogItems.AddRange(options.Values.Select(value => new MultiSelectDialogItem(value.Key, value.Value, options.DefaultValues?.Contains(value.Key) ?? false)));
			// Assigning the filter also refreshes the view, so a filter left from an earlier call
			// no longer hides the new items.
			FilterName=string.Empty;
			return this;
		}

		public void SelectAll()
		{
			// The view yields only items that pass the filter, so hidden items keep their current
			// tick state.
			foreach (MultiSelectDialogItem item in DialogItemsView.Cast<MultiSelectDialogItem>())
			{
				item.IsChecked = true;
			}
		}

		public void UnselectAll()
		{
			foreach (MultiSelectDialogItem item in DialogItemsView.Cast<MultiSelectDialogItem>())
			{
				item.IsChecked = false;
			}
		}

		private bool DoFilterItemsView(object obj)
		{
			if (obj is not MultiSelectDialogItem item)
			{
				return false;
			}
			// A null or empty filter lets every item through.
			return string.IsNullOrEmpty(FilterName) || item.Name.ContainsIgnoreCase(FilterName);
		}
	}

	public class MultiSelectDialogItem : PropertyChangedBase
	{
		public int Id { get; }

		public string Name { get; }

		private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Returning early on an equal value avoids a change notification when nothing
                // changed.
                if (_isChecked == value)
                {
                    return;
                }
                _isChecked = value;
				NotifyOfPropertyChange();
			}
        }

		public MultiSelectDialogItem(int id, string name, bool isChecked)
        {
			Id = id;
			Name = name;
			IsChecked = isChecked;
		}
	}
}
