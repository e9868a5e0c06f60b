/*
 * Keeps a registry of popup items keyed by id and shows at most one of them at a time, inside a
 * WPF Popup placed to the left of the shell's top grid. Items are registered with AddItem.
 * ShowPanel and TogglePanel then route through ShowPanelCore, which clears the current item,
 * starts the new one and closes the side panel on its side. Hiding always ends in HidePanelCore,
 * which is reached from the public hide calls, the Popup's Closed event, tab workspace changes and
 * the clear-space signal. Show and hide calls return without effect until Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Utils;
using Serilog.Events;
using Tin.Core;

namespace AppBaseNs.UiBlocks.Popups
{
	public class PopupManager : ModelBase, IPopupManager, ISingletonService
	{
		private PopupPanelViewModel _panelViewModel;
		private PopupPanelView      _panelView;
		/// <summary>
		/// The item currently shown, or null. ShowPanelCore sets it only after the item started
		/// successfully.
		/// </summary>
		private PopupManagerItem    _openedItem;

		private Grid _shellTopGrid;
		private Grid _shellTabGrid;

		private bool _isInitialized;
		/// <summary>
		/// Set by SetSignalOfClearSpace and consumed by ClearSpaceIfSignaled. Every ShowPanelCore
		/// call resets it, so a pending signal cannot hide a panel opened afterwards.
		/// </summary>
		private bool _gotClearSpaceSignal;
		/// <summary>
		/// Reentrancy guard: a nested call that reaches HidePanelCore while one is already running
		/// returns at once, so the item's OnHide runs only once.
		/// </summary>
		private bool _inHide;

		#region Публичный интерфейс

		public IPopupPanel PanelViewModel => _panelViewModel;

		#endregion

		#region Свойства

		internal PopupManagerItem OpenedItem => _openedItem;

		internal Grid ShellTopGrid => _shellTopGrid;

		internal Grid ShellTabGrid => _shellTabGrid;

		internal PopupPanelView PanelView => _panelView;

		internal Popup Popup { get; private set; }

		internal IInfrastructure Infr
		{
			get;
		}

		internal IShell Shell 
		{ 
			get; 
			private set;
		}

		void ISingletonService.Show(string itemId, WorkspacePreferences workspacePreferences)
		{
			ShowPanel(itemId);
		}

		IDocumentBase ISingletonService.GetDocument(string itemId)
		{
			// Throws when the id is unknown or the item returns no document, so callers never get
			// null.
			var doc = FindItem(itemId)?.GetDocument();
			if (doc == null)
				throw new BelbenoException("ERROR");
			return doc;
		}

		#endregion

		#region Поля

		/// <summary>
		/// AddItem rejects a duplicate id instead of replacing the existing entry.
		/// </summary>
		private readonly Dictionary<string, PopupManagerItem> _items = new Dictionary<string, PopupManagerItem>();

		#endregion

		#region Конструктор

		public PopupManager(IInfrastructure infr)
		{
			Infr = infr;
		}

		#endregion

		#region Реализация

		/// <summary>
		/// GetViewParts must run before the Popup is built, because PlacementTarget uses
		/// _shellTopGrid. _isInitialized is set last, so the public methods stay inert until the
		/// view model, view and Popup all exist.
		/// </summary>
		public virtual void Initialize()
		{
			Shell = Infr.Shell;
			Shell.GetViewParts(out _shellTopGrid, out _shellTabGrid);

			_panelViewModel = new PopupPanelViewModel(this);

			_panelView = new PopupPanelView
			{
				DataContext = _panelViewModel
			};

			Popup = new Popup();
			Popup.AllowsTransparency = true;
			Popup.PlacementTarget = _shellTopGrid;
			Popup.Placement = PlacementMode.Left;
			Popup.Child = _panelView;

			Popup.Closed += (s, ea) =>
			{
				HidePanelCore();
			};

			// Switching tabs hides the panel, since GetTargetWorkspace and GetTargetDocument read
			// the current tab.
			Shell.CurrentTabWorkspaceChangedEvent.AddHandler((ws, x) => { HidePanelCore(); });

			_isInitialized = true;
		}

		public void SetSignalOfClearSpace()
		{
			if (!_isInitialized)
				return;
			_gotClearSpaceSignal = true;
		}

		/// <summary>
		/// Hides only if a signal arrived after the last show. For example, SetSignalOfClearSpace,
		/// then ShowPanel, then ClearSpaceIfSignaled leaves the new panel open, because
		/// ShowPanelCore reset the flag.
		/// </summary>
		public void ClearSpaceIfSignaled()
		{
			if (!_isInitialized)
				return;
			if (_gotClearSpaceSignal)
			{
				_gotClearSpaceSignal = false;
				HidePanelCore();
			}
		}

		internal IWorkspaceHolder GetTargetWorkspaceHolder()
		{
			return Shell.CurrentTabWorkspaceHolder;
		}

		internal IWorkspace GetTargetWorkspace()
		{
			return Shell.CurrentTabWorkspace;
		}

		internal IDocumentBase GetTargetDocument()
		{
			// Null when the current tab's workspace is not an ICanvasWorkspace.
			return (GetTargetWorkspace() as ICanvasWorkspace)?.Bed;
		}

		#endregion

		#region Управление

		/// <summary>
		/// Returns null without registering when docFactory is null or the id is taken. A null id
		/// falls back to the factory id string, a null caption to the factory name, and null flags
		/// to UsesCloseButton. ConfigureShow runs only once the item is in the dictionary.
		/// </summary>
		public IPopupManagerItem AddItem(string itemId, IDocFactory docFactory, SideItemFlags? flags, string caption, bool isDisposeDocumentOnHide = false)
		{
			if (docFactory == null)
				return null;

			if (itemId == null)
				itemId = docFactory.FactoryId.ToStringCore();

			if (_items.ContainsKey(itemId))
				return null;

			if (caption == null)
				caption = docFactory.FactoryName;

			var it = new PopupManagerItem(this, itemId, docFactory)
				{
					Flags   = flags ?? SideItemFlags.UsesCloseButton,
					Caption = caption
				};
			if (isDisposeDocumentOnHide)
				it.SetDisposeDocumentOnHide();
			_items.Add(itemId, it);
			docFactory.ConfigureShow(this, itemId);
			return it;
		}

		/// <summary>
		/// An unknown id is ignored; a known item is disposed before it leaves the dictionary.
		/// </summary>
		public void RemoveItem(string itemId)
		{
			if (!_items.TryGetValue(itemId, out var item))
				return;

			item.Dispose();
			_items.Remove(itemId);
		}

		/// <summary>
		/// Disposes only the documents; the items stay registered.
		/// </summary>
		public void CloseItems()
		{
			_items.Values.ForEach(it => it.DisposeDocument());
		}

		internal PopupManagerItem FindItem(string itemId)
		{
			if (!_items.TryGetValue(itemId, out var item))
				return null;

			return item;
		}

		IPopupManagerItem IPopupManager.FindItem(string itemId)
		{
			if (!_items.TryGetValue(itemId, out var item))
				return null;

			return item;
		}

		/// <summary>
		/// Calling twice with the same id first opens and then hides; a different id replaces the
		/// open item.
		/// </summary>
		public void TogglePanel(string itemId)
		{
			// закрывает, если это нужный item
			// иначе открывает заново

			JoLog.Write(LogEventLevel.Information, 11, 10, 
				() => $"PopupManager TogglePanel({itemId}) Current={_openedItem?.ItemId}");

			if (!_isInitialized)
				return;

			if (_openedItem != null && string.Equals(_openedItem.ItemId, itemId))
			{
				HidePanel();
				return;
			}

			if (!_items.TryGetValue(itemId, out var item))
				return;

			ShowPanelCore(item);
		}

		public void ShowPanel(string itemId)
		{
			if (!_isInitialized)
				return;

			if (!_items.TryGetValue(itemId, out var item))
				return;

			ShowPanelCore(item);
		}

		internal void ShowPanelCore(PopupManagerItem item)
		{
			_gotClearSpaceSignal = false;

			// Если об этом элементе и пришла ошибка
			if (item == null)
				return;

			// Если это уже выбранный
			if (item == _openedItem)
				return;

			// The previous item is cleared before the new one starts. If OnShow returns false, the
			// panel is hidden and nothing is marked open, so a failed start leaves the panel
			// empty.
			ClearPanel();

			// Если не стартовал
			if (!item.OnShow())
			{
				_panelViewModel.OnHide();
				return;
			}

			// Закрываем Side если он в открыт
			// Второй вызов HidePanel у SideManager ничего не сделает,
			// так как не понятно, откуда был вызван первый вызов HidePanel,
			// но якобы был, так как didClear == false
			// Если его не сделать, то на сайде будет открыт элемент - но с пустым документом
			Shell.SidePanelManager.HidePanel(item.Side);

			_openedItem = item;
			_panelViewModel.OnShow(item);
		}

		public void HidePanel()
		{
			if (!_isInitialized)
				return;
			HidePanelCore();
		}

		public void HidePanel(Sides side)
		{
			if (!_isInitialized)
				return;
			// Hides only when the open item sits on the given side; with nothing open,
			// HidePanelCore still runs.
			if (_openedItem != null && _openedItem.Side != side)
				return;

			HidePanelCore();
		}

		private void HidePanelCore()
		{
			JoLog.Write(LogEventLevel.Information, 11, 10, () => "PopupManager HidePanelCore()");

			var isLog = CoreVars.Flag01;
			if (_inHide)
				return;
			_inHide = true;

			try
			{
				_panelViewModel.OnHide();

				// При запуске может быть не всё инициализировано: DocumentComputational
				if (_openedItem != null)
				{
					_openedItem.OnHide();
					_openedItem = null;
				}
			}
			finally
			{
				_inHide = false;
			}
		}

		/// <summary>
		/// Calls OnClear instead of OnHide on the view model, so the panel stays up while its
		/// visual tree is dropped for the next item.
		/// </summary>
		private void ClearPanel()
		{
			JoLog.Write(LogEventLevel.Information, 11, 10, () => "PopupManager ClearPanel()");

			if (_openedItem == null)
				return;

			// Сперва очищаем VisualTree чтобы были пересозданы визуальные объекты при redraw
			_panelViewModel.OnClear();

			_openedItem.OnHide();
			_openedItem = null;
		}

		public string GetOpenedItemId()
		{
			return _openedItem?.ItemId;
		}

		public bool IsItemOpened(string itemId)
		{
			return _openedItem != null && string.Equals(_openedItem.ItemId, itemId);
		}

		/// <summary>
		/// Items stay registered with only their documents disposed, whereas Dispose removes the
		/// items.
		/// </summary>
		public void Clear()
		{
			HidePanel();
			CloseItems();
			_openedItem = null;
		}

		public virtual void Dispose()
		{
			_items.Values.ForEach(it => it.Dispose());

			_items.Clear();
			_openedItem = null;
		}

		#endregion
	}
}
