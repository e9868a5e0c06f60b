/*
 * Lets the user pick one Guid from a set of named entries, with optional filtering by name.
 * Assigning Values rebuilds DialogItems and selects the first item. The selection sets Value and
 * CanDoOk. FilterName re-filters the default view of DialogItems through DoFilterItemsView and
 * moves the selection to the first visible item. SetOptions applies the values first, then clears
 * the filter, then applies the default, so a matching default wins over the first-item selection.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Tin.Core;
using Belbeno.Oik.Utils;
using System.ComponentModel;
using System.Windows.Data;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs;

[Export(typeof(ISelectGuidDialog))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class SelectGuidDialogViewModel : DialogBase, ISelectGuidDialog
{
    public Guid Value
    {
        get => _value;
        set => this.SetPropertyValue(ref _value, value);
    }
    private Guid _value;


    public Dictionary<Guid, string> Values
    {
        get => _values;
        set
        {
            this.SetPropertyValue(ref _values, value);

            // Clearing first makes each assignment replace the list rather than append to it. An
            // empty dictionary leaves no first item, so the selection becomes null and Value
            // becomes Guid.Empty.
            DialogItems.Clear();
            DialogItems.AddRange(_values.Select(kvp => new SelectGuidDialogItem(kvp.Key, kvp.Value)));

            SelectedDialogItem = DialogItems.ElementAtOrDefault(0);
        }
    }
    private Dictionary<Guid, string> _values;


    public IObservableCollection<SelectGuidDialogItem> DialogItems { get; } = new BindableCollection<SelectGuidDialogItem>();

    public ICollectionView DialogItemsView { get; }


    public SelectGuidDialogItem SelectedDialogItem
    {
        get => _selectedDialogItem;
        set
        {
            this.SetPropertyValue(ref _selectedDialogItem, value);

            // A null selection resets Value to Guid.Empty. CanDoOk depends on both, so it is
            // re-raised here.
            Value = _selectedDialogItem?.Id ?? Guid.Empty;

            NotifyOfPropertyChange<bool>(() => CanDoOk);
        }
    }
    private SelectGuidDialogItem _selectedDialogItem;


    public bool IsFilterVisible
    {
        get => _isFilterVisible;
        set => this.SetPropertyValue(ref _isFilterVisible, value);
    }


    public string FilterName
    {
        get => _filterName;
        set
        {
            this.SetPropertyValue(ref _filterName, value);

            // Refresh re-runs the filter over all items. The selection then jumps to the first
            // visible item, or to null if none match. For example, filter "ab" over names "Abc"
            // and "xyz" selects "Abc".
            DialogItemsView.Refresh();

            SelectedDialogItem = DialogItemsView.Cast<SelectGuidDialogItem>().FirstOrDefault();
        }
    }


    public SelectGuidDialogViewModel()
    {
        // The filter is attached to the default view of DialogItems, so controls bound to that
        // default view show the filtered items.
        DialogItemsView = CollectionViewSource.GetDefaultView(DialogItems);
        DialogItemsView.Filter = DoFilterItemsView;
    }


    public override DialogOptions GetDialogOptions()
    {
        return new DialogOptions(DialogHeaderType.NormalHeader)
        {
            CloseWhenEnter = true
        };
    }


    public ISelectGuidDialog SetOptions(SelectGuidDialogOptions options)
    {
        this.Content = options.Content;
        this.OkButtonContent = options.OkButtonContent ?? "ОК";
        this.CancelButtonContent = options.CancelButtonContent ?? "Отмена";

        // The order is needed because Values and FilterName each reset the selection, so the
        // default has to be applied after both.
        this.Values = options.Values;

        this.FilterName = string.Empty;
        this.IsFilterVisible = options.IsFilterVisible;

        if (options.DefaultValue != null)
        {
            SetDefaultValue(options.DefaultValue.Value);
        }

        return this;
    }


    private string _filterName;
    private bool _isFilterVisible;

    /// <summary>
    /// Non-item objects are hidden. A null or empty filter shows everything; otherwise the match is
    /// a case-insensitive substring of Name.
    /// </summary>
    private bool DoFilterItemsView(object obj)
    {
        SelectGuidDialogItem dialogitem = obj as SelectGuidDialogItem;
        if (dialogitem == null) return false;

        return string.IsNullOrEmpty(FilterName) || dialogitem.Name.ContainsIgnoreCase(FilterName);
    }


    /// <summary>
    /// An id not in the list leaves the current selection unchanged.
    /// </summary>
    private void SetDefaultValue(Guid value)
    {
        SelectGuidDialogItem foundDialogItem = DialogItems.FirstOrDefault(i => i.Id == value);
        if (foundDialogItem != null)
        {
            this.SelectedDialogItem = foundDialogItem;
        }
    }


    /// <summary>
    /// An entry whose key is Guid.Empty can be selected but never confirmed.
    /// </summary>
    public bool CanDoOk => SelectedDialogItem != null && Value != Guid.Empty;
}

public class SelectGuidDialogItem
{
    public Guid Id { get; }
    public string Name { get; }


    public SelectGuidDialogItem(Guid id, string name)
    {
        Id = id;
        Name = name;
    }
}
