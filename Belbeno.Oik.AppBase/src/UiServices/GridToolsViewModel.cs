/*
 * Backs a grid tools view for a Telerik grid. After Setup binds a grid and a settings item id,
 * commands save the grid layout as an XML string through the data context's settings API, reapply
 * or remove the stored item found in its UI item collection, and clear all column filters. It also
 * builds context menu entries for column visibility and for the save and reset commands, and
 * renders the active column filters as readable text. TryResolveUiItem refreshes the cached stored
 * item, and the apply and remove commands also call it from their can-execute checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Tin.Core.Commands;
using ContextMenuNs = AppBaseNs.UiBlocks.ContextMenuNs;

namespace AppBaseNs.UiServices
{
	public class GridToolsViewModel : InnerScreenLight
	{
		private readonly IInfrastructure _infr;
		private RadGridView? _gridElement;
		private string? _uiItemId;
		private DbUiItemDto? _uiItem;
		private bool _isSaveSort;

		public RadGridView? GridElement => _gridElement;
		public ICommand SaveCurrentSettingsCommand { get; }
		public ICommand ApplySavedSettingsCommand { get; }
		public ICommand RemoveSavedSettingsCommand { get; }
		public ICommand ClearViewFiltersCommand { get; }

		public GridToolsViewModel(IInfrastructure infr, bool isSaveSort, bool isCompact)
		{
			_infr = infr;
			_isSaveSort = isSaveSort;
			// The compact flag picks the alternate view type.
			OverrideViewType(isCompact ? typeof(GridToolsView2) : typeof(GridToolsView));
			SaveCurrentSettingsCommand = new RelayCommand(p =>
				{
					var xString = GridViewHelper.SerializeToXmlString(_gridElement!, _isSaveSort);
					string errText = "";
					try
					{
						// Save returns the stored item; a null result or an exception leads to the
						// error toast, which carries the exception message when there was one.
						_uiItem = _infr.DataContext.UiSettingsUpdateApi.Save(_uiItemId!, xString);
					}
					catch (Exception ex)
					{
						_uiItem = null;
						errText = ex.Message;
					}
					
					if (_uiItem != null) 
						Infr.ToastService.Show(View, "Настройки таблицы сохранены", false);
					else 
						Infr.ToastService.ShowError(View, "Ошибка при сохранении настроек таблицы " + errText);
					CommandManager.InvalidateRequerySuggested();
				}
			);
			ApplySavedSettingsCommand = new RelayCommand(p =>
				{
					TryResolveUiItem();
					if (_uiItem == null) return;
					GridViewHelper.LoadFromXml(_gridElement!, _uiItem.Xml1);
				},
				p => TryResolveUiItem()
			);
			RemoveSavedSettingsCommand = new RelayCommand(p =>
				{
					TryResolveUiItem();
					if (_uiItem == null) return;
					_infr.DataContext.UiSettingsUpdateApi.Remove(_uiItemId!);
					// Success is judged by the item no longer being found in the collection after
					// the remove call.
					TryResolveUiItem();
					if (_uiItem == null)
						Infr.ToastService.Show(View, "Настройки таблицы сброшены. Чтобы увидеть изменения, откройте вкладку заново", false);
					else 
						Infr.ToastService.ShowError(View, "Ошибка при сбросе настроек таблицы");
					CommandManager.InvalidateRequerySuggested();
				},
				p => TryResolveUiItem()
			);
			ClearViewFiltersCommand = new RelayCommand(p =>
				{
					if(_gridElement == null) return;
					// Notifications stay suspended while each column's filters and the descriptor
					// collection are cleared, and resume afterwards.
					_gridElement.FilterDescriptors.SuspendNotifications();
					foreach (var column in _gridElement.Columns)
					{
						column.ClearFilters();
					}
					_gridElement.FilterDescriptors.Clear();
					_gridElement.FilterDescriptors.ResumeNotifications();
					CommandManager.InvalidateRequerySuggested();
				},
				p => _gridElement != null && _gridElement.FilterDescriptors.Count > 0
			);
		}
	
		public void Setup(RadGridView gridElement,  string uiItemId)
		{
			// An empty id, a null grid or an already bound grid makes the call do nothing, so only
			// the first valid call binds.
			if(String.IsNullOrEmpty(uiItemId))
				return;
			if(gridElement == null)
				return;
			if(_gridElement != null)
				return;
			_gridElement = gridElement;
			_uiItemId = uiItemId;
			WireGrid();
			TryResolveUiItem();
			NotifyOfPropertyChange(() => GridElement);
			CommandManager.InvalidateRequerySuggested();
		}

		private void WireGrid()
		{
		}

		private bool TryResolveUiItem()
		{
			// Reset first so a missing entry does not leave a previous item cached.
			_uiItem = null;
			if (string.IsNullOrEmpty(_uiItemId)) return false;
			if (_infr.DataContext.UiItemCollection.TryGetValue(_uiItemId, out var item))
			{
				_uiItem = item;
			}

			return _uiItem != null;
		}

		public IList<ContextMenuNs.ItemBase> CollectMenu()
		{
			var menuArray = new List<ContextMenuNs.ItemBase>();
			foreach (var column in GridElement!.Columns)
			{
				var item = new ContextMenuNs.CheckableItem(column.IsVisible)
				{
					DisplayName = $"Отображать столбец \"{column.Header?.ToString()?.RemoveNewLines()}\"",
					CoerceInputHook = (isChecked) =>
					{
						column.IsVisible = isChecked;
						return column.IsVisible;
					}
				};
				menuArray.Add(item);
			}

			menuArray.Add(new ContextMenuNs.SeparatorItem());
			menuArray.Add(new ContextMenuNs.CommandItem
			{
				Command = SaveCurrentSettingsCommand,
				DisplayName = "Сохранить настройки таблицы: видимость столбцов, ширина и т.д.",
				BelbenoGlyph = 'I'
			});
			menuArray.Add(new ContextMenuNs.CommandItem
			{
				Command = RemoveSavedSettingsCommand,
				DisplayName = "Сбросить настройки таблицы по умолчанию",
				BelbenoGlyph = 'E'
			});
			return menuArray;
		}

	
		/// <summary>
		/// Joins one term per filtered column with " И ", and a field filter takes precedence over
		/// a distinct filter when both are active; e.g. prefix "P" and column Name with distinct
		/// values a and b give P И (Name = "a" ИЛИ = "b").
		/// </summary>
		public string GetViewFilterString(string prefix = "")
		{
			List<string> result = new List<string>();
			if (!string.IsNullOrEmpty(prefix)) result.Add(prefix);
			
			foreach (var column in GridElement!.Columns)
			{
				string word;
				
				if (column.ColumnFilterDescriptor.FieldFilter.IsActive)
					word = GetColumnFieldFilterString(column.ColumnFilterDescriptor.FieldFilter);
				else if (column.ColumnFilterDescriptor.DistinctFilter.IsActive)
					word = GetColumnDistinctFilterString(column.ColumnFilterDescriptor.DistinctFilter);
				else continue;
				
				result.Add($"({column.Header} {word})");
			}

			return String.Join(" И ", result);
		}

		private static string GetColumnFieldFilterString(IFieldFilterDescriptor filter)
		{
			// Both active conditions are joined by the localized logical operator; an inactive one
			// is dropped, and if neither is active the result is an empty string.
			var filterStr1 = GetColumnFieldFilterValueString(filter.Filter1);
			var filterStr2 = GetColumnFieldFilterValueString(filter.Filter2);

			if (!String.IsNullOrEmpty(filterStr1) && !String.IsNullOrEmpty(filterStr2))
			{
				return $"{filterStr1} {filter.LogicalOperator.GetLocalizedDescription()} {filterStr2}";
			}

			if (!String.IsNullOrEmpty(filterStr1)) return filterStr1;
			if (!String.IsNullOrEmpty(filterStr2)) return filterStr2;
			return String.Empty;
		}

		private static string GetColumnFieldFilterValueString(OperatorValueFilterDescriptorBase filter)
		{
			if (!filter.IsActive) return String.Empty;
			// An unset value yields just the operator text.
			var valueStr = filter.Value == OperatorValueFilterDescriptorBase.UnsetValue ? "" : $" \"{filter.Value}\"";
			return $"{filter.Operator.GetLocalizedDescription()}" + valueStr;
		}

		private static string GetColumnDistinctFilterString(IDistinctValuesFilterDescriptor filter)
		{
			return String.Join(" ИЛИ ", filter.DistinctValues.Select(v => $"= \"{v}\"").ToList());
		}
	}
}
