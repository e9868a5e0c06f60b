/*
 * Gives a RadGridView a column-visibility menu, commands to save, apply and remove its layout
 * through a settings API keyed by a UI item id, a command to clear all filters, and a readable
 * summary of active column filters. Setup must be called once with a grid and an id before the
 * commands do real work. _uiItem holds the saved-settings record last found by TryResolveUiItem.
 * The can-execute predicates of Apply and Remove call TryResolveUiItem, so every command-state
 * query refreshes _uiItem. Save serializes the grid to XML, including sort state when the
 * constructor flag is set, and keeps the record the API returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Belbeno.Oik.Utils;
using Serilog;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Tin.Core.Commands;

namespace AppBaseNs.UiServices
{
    public class GridToolsVm : InnerScreenLight
    {
        private readonly IInfrastructure _infr;
        private RadGridView _gridElement;
        private string _uiItemId;
        private DataServices.DbUiItemDto _uiItem;
        /// <summary>
        /// When true, the saved XML also carries the grid's sort state, because this flag is passed
        /// to SerializeToXmlString.
        /// </summary>
        private readonly bool _isSaveSort;
        public RadGridView GridElement => _gridElement;
        public ICommand SaveCurrentSettingsCommand { get; }
        public ICommand ApplySavedSettingsCommand { get; }
        public ICommand RemoveSavedSettingsCommand { get; }
        public ICommand ClearViewFiltersCommand { get; }
        
        public GridToolsVm(IInfrastructure infr, bool isSaveSort, bool isCompact)
        {
            _infr = infr;
            _isSaveSort = isSaveSort;
            // isCompact selects GridToolsView2 instead of GridToolsView as the view.
            OverrideViewType(isCompact ? typeof(GridToolsView2) : typeof(GridToolsView));

            SaveCurrentSettingsCommand = new RelayCommand(
                _ =>
                {
                    var xml = GridViewHelper.SerializeToXmlString(_gridElement, _isSaveSort);
                    var exText = "";
                    // Any exception from Save is caught and its message is appended to the error
                    // toast. A null result without an exception shows the error toast with no
                    // extra text.
                    try
                    {
                        _uiItem = _infr.DataContext.UiSettingsUpdateApi.Save(_uiItemId, xml);
                    }
                    catch (Exception ex)
                    {
                        _uiItem = null;
                        exText = ex.Message;
                    }

                    if (_uiItem != null)
                        Infr.ToastService.Show(View, "Настройки таблицы сохранены", false);
                    else
                        Infr.ToastService.ShowError(View, "Ошибка при сохранении настроек таблицы " + exText, true);

                    // Forces the can-execute predicates to run again, so Apply and Remove become
                    // enabled once a saved record exists.
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }
            );

            // Both the can-execute predicate and the action call TryResolveUiItem, so _uiItem is
            // reloaded from UiItemCollection each time the command state is queried.
            ApplySavedSettingsCommand = new RelayCommand(
                _ =>
                {
                    TryResolveUiItem();
                    if (_uiItem == null) return;

                    GridViewHelper.LoadFromXml(_gridElement, _uiItem.Xml1, System.Xml.Linq.LoadOptions.None);
                },
                _ => TryResolveUiItem()
            );

            RemoveSavedSettingsCommand = new RelayCommand(
                _ =>
                {
                    TryResolveUiItem();
                    if (_uiItem == null) return;

                    _infr.DataContext.UiSettingsUpdateApi.Remove(_uiItemId);

                    // Success is judged by looking the record up again. If it is still in
                    // UiItemCollection after Remove, the error toast is shown. The grid itself is
                    // not reset, which is why the message asks the user to reopen the tab.
                    TryResolveUiItem();
                    if (_uiItem == null)
                        Infr.ToastService.Show(View, "Настройки таблицы сброшены. Чтобы увидеть изменения, откройте вкладку заново", false);
                    else
                        Infr.ToastService.ShowError(View, "Ошибка при сбросе настроек таблицы", true);

                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                },
                _ => TryResolveUiItem()
            );
            
            // Enabled only after Setup has run and while at least one filter descriptor is
            // present.
            ClearViewFiltersCommand = new RelayCommand(
                _ =>
                {
                    if (_gridElement == null) return;
                    
                    // Descriptor notifications are held back while every column's filters and then
                    // the descriptor collection are cleared, and resumed afterwards.
                    _gridElement.FilterDescriptors.SuspendNotifications();
                    
                    foreach (var column in _gridElement.Columns)
                    {
                        column.ClearFilters();
                    }
                    
                    _gridElement.FilterDescriptors.Clear();
                    _gridElement.FilterDescriptors.ResumeNotifications();

                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                },
                _ => _gridElement != null && _gridElement.FilterDescriptors.Count > 0
                );
        }

        public void Setup(RadGridView gridElement, string uiItemId)
        {
            // Returns silently on an empty id or a null grid. Every call after the first
            // successful one is ignored, so the grid and id cannot be swapped later.
            if (string.IsNullOrEmpty(uiItemId)) return;
            if (gridElement == null) return;
            if (_gridElement != null) return;

            _gridElement = gridElement;
            _uiItemId = uiItemId;
            WireGrid();
            TryResolveUiItem();

            // Raises a change notice for GridElement and requeries command states, because the
            // predicates of Apply, Remove and ClearViewFilters depend on the grid and id just set.
            NotifyOfPropertyChange(() => GridElement);
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        private void WireGrid()
        {
        }

        private bool TryResolveUiItem()
        {
            // Cleared first so that a failed lookup leaves null instead of a stale record. Returns
            // false when no id has been set.
            _uiItem = null;
            if (string.IsNullOrEmpty(_uiItemId)) return false;
            
            if (_infr.DataContext.UiItemCollection.TryGetValue(_uiItemId, out var uiItem)) _uiItem = uiItem;
            return _uiItem != null;
        }

        /// <summary>
        /// Must be called after Setup, because GridElement is read directly. Builds one checkable
        /// entry per column, then adds a separator and the save and reset commands.
        /// </summary>
        public IList<ItemBase> CollectMenu()
        {
            var levelColumns = new List<ItemBase>();
            foreach (var column in GridElement.Columns)
            {
                // The check state starts from the column's visibility. The hook sets IsVisible and
                // returns the value the column actually took. A null header gives empty quotes in
                // the caption.
                levelColumns.Add(new CheckableItem(column.IsVisible, null)
                {
                    DisplayName = "Отображать столбец \"" + column.Header?.ToString().RemoveNewLines() + "\"",
                    CoerceInputHook = (isChecked) =>
                    {
                        column.IsVisible = isChecked;
                        return column.IsVisible;
                    }
                });
            }

            levelColumns.Add(new SeparatorItem());

            levelColumns.Add(new CommandItem
            {
                Command = SaveCurrentSettingsCommand,
                DisplayName = "Сохранить настройки таблицы: видимость столбцов, ширина и т.д.",
                BelbenoGlyph = 'I',
            });

            levelColumns.Add(new CommandItem
            {
                Command = RemoveSavedSettingsCommand,
                DisplayName = "Сбросить настройки таблицы по умолчанию",
                BelbenoGlyph = 'E'
            });

            return levelColumns;
        }

        /// <summary>
        /// Must also follow Setup. Builds a readable summary of active column filters, joined by "
        /// И " after an optional prefix. For example, prefix P and column A with distinct values x
        /// and y give P И (A = "x" ИЛИ = "y"). With no prefix and no active filters the result is
        /// an empty string.
        /// </summary>
        public string GetViewFilterString(string prefix = "")
        {
            var filterStrings = new List<string>();
            
            if (!String.IsNullOrEmpty(prefix)) filterStrings.Add(prefix);
            
            foreach (var column in GridElement.Columns)
            {
                var columnFilterString = string.Empty;
                // A column's field filter takes precedence over its distinct-values filter.
                // Columns with neither filter active are skipped.
                if (column.ColumnFilterDescriptor.FieldFilter.IsActive)
                {
                    var filter = column.ColumnFilterDescriptor.FieldFilter;
                    columnFilterString = GetColumnFieldFilterString(filter);
                }
                else if (column.ColumnFilterDescriptor.DistinctFilter.IsActive)
                {
                    var filter = column.ColumnFilterDescriptor.DistinctFilter;
                    columnFilterString = GetColumnDistinctFilterString(filter);
                }
                else continue;
                
                filterStrings.Add($"({column.Header} {columnFilterString})");
            }
            
            return string.Join(" И ", filterStrings);
        }

        private static string GetColumnFieldFilterString(IFieldFilterDescriptor filter)
        {
            var val1 = GetColumnFieldFilterValueString(filter.Filter1);
            var val2 = GetColumnFieldFilterValueString(filter.Filter2);

            // When both conditions are active, they are joined by the localized logical operator.
            // When only one is active, it stands alone. When neither is active, the result is an
            // empty string.
            if (!String.IsNullOrEmpty(val1) && !String.IsNullOrEmpty(val2)) return $"{val1} {filter.LogicalOperator.GetLocalizedDescription()} {val2}";
            if (!String.IsNullOrEmpty(val1)) return val1;
            if (!String.IsNullOrEmpty(val2)) return val2;
            return string.Empty;
        }

        private static string GetColumnFieldFilterValueString(OperatorValueFilterDescriptorBase filter)
        {
            if (!filter.IsActive) return string.Empty;
            // When no value is set, only the operator text is returned. Otherwise the value
            // follows in quotes after a space.
            var filterValueStr = filter.Value != OperatorValueFilterDescriptorBase.UnsetValue ? $" \"{filter.Value}\"" : "";
            return filter.Operator.GetLocalizedDescription() + filterValueStr;
        }

        private static string GetColumnDistinctFilterString(IDistinctValuesFilterDescriptor filter)
        {
            // Each distinct value becomes an equality clause, and the clauses are joined by " ИЛИ
            // ". An empty set of values gives an empty string.
            return string.Join(" ИЛИ ", filter.DistinctValues.Select(v => $"= \"{v}\"").ToList());
        }
    }
}
