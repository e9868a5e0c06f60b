/*
 * Lays out cell-sized documents on a WPF grid docked to one side of the window, either in a design
 * view or in a final view. WidthInCells sets the bar's thickness across its axis, and a bool
 * occupancy map checks placement. Once the view loads, each RebuildView call first re-checks the
 * items, removing or hiding those that don't fit, and then rebuilds the row and column
 * definitions. Far-aligned items are pushed past a star-sized spacer at the split index. A merged
 * ResourceDictionary is swapped when the context resource index changes. GridBarControl is a
 * ListBox that passes its IsDesignMode to each item container.
 */
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.Resources;
using Serilog.Events;
using Tin.Core.Commands;

namespace AppBaseNs.UiBlocks.GridBarNs
{
	/// <summary>
	/// Screen that owns the item container, the occupancy map and the single attached view;
	/// template instances only hold items for copying through ApplyNewContent.
	/// </summary>
	[ViewType(typeof(GridBarView))]
	public class GridBar : SyncScreen, IGridBar, IHaveContextResources
	{
		#region Design flags

		/// <summary>
		/// Smallest far-axis start among far-aligned items, found in CoerceItemsConsistency; -1
		/// means there is no split and no star spacer.
		/// </summary>
		private int _splitIndex = -1;

		/// <summary>
		/// A change triggers a full rebuild: design mode shows the whole design grid with logical
		/// positions and no split.
		/// </summary>
		public bool IsDesignMode
		{
			get => _isDesignMode;
			set
			{
				if (value == _isDesignMode)
					return;

				_isDesignMode = value;

				EnsureIsDesignModeProceeded();
				NotifyOfPropertyChange(() => IsDesignMode);
			}
		}

		/// <summary>
		/// Top or Bottom makes the bar horizontal, so WidthInCells counts rows and the bar runs
		/// along columns; Left or Right is the reverse. Setting Dock does not rebuild the view.
		/// </summary>
		public Dock Dock
		{
			get => _dock;
			set
			{
				_dock = value;
				_isHorizontal = value == Dock.Top || value == Dock.Bottom;
			}
		}

		/// <summary>
		/// Setting this directly does not rebuild; ApplyDimensions is the path that rebuilds and
		/// notifies the shell.
		/// </summary>
		public int WidthInCells { get; set; } // count of cells

		#endregion
		#region Resources

		private readonly IContextResourceManager _contextResourceManager = ContextResourceManager.Instance;
		/// <summary>
		/// Requested index, where -1 means no context resources; _loadedContextResourcesIndex
		/// records what is merged into the view, so the initial 1 against -1 makes the first
		/// EnsureContextResources load.
		/// </summary>
		private int _contextResourcesIndex = 1;
		private int _loadedContextResourcesIndex = -1;

		#endregion

		public GridBar(Dock dock) : this(false)
		{
			Dock = dock;
		}

		/// <summary>
		/// Template bars add items to Items without activating them and get no ItemRemoveCommand.
		/// </summary>
		public GridBar(bool isTemplate)
		{
			_isTemplate = isTemplate;
			_itemContainer = new GridBarItemContainer(this);

			if (isTemplate)
				return;

			// The command is always executable and removes the item passed as parameter, with
			// shell notification.
			ItemRemoveCommand = new RelayCommand(p => RemoveItem((GridBarItem)p, true), _ => true);
		}
		protected override void OnInitialize()
		{
			base.OnInitialize();

			// Infr is only set here, so AddItem and RemoveItem in UI mode, ApplyDimensions and the
			// confirm dialog need the screen to be initialized first.
			Infr = IoC.Get<IInfrastructure>();
		}
		protected override void OnActivate()
		{
			base.OnActivate();

			((IActivate)_itemContainer).Activate();
		}
		/// <summary>
		/// Items are deactivated before the bar itself.
		/// </summary>
		protected override void OnDeactivate(bool close)
		{
			((IDeactivate)_itemContainer).Deactivate(close);

			base.OnDeactivate(close);
		}
		/// <summary>
		/// Only one view can ever be bound; attaching a different view throws, and the view must
		/// implement IGridBarView.
		/// </summary>
		protected override void OnViewAttached(object view, object context)
		{
			if (_view != null && !ReferenceEquals(view, _view))
				throw new SystemException("ERROR");


			_view = view as IGridBarView;
			ArgumentNullException.ThrowIfNull(_view, "IDocGridView");
		}
		/// <summary>
		/// Runs once: the view gets the model, resources are merged, the grid is built, and then
		/// ViewLoaded completes any WaitViewLoadedAsync waiters.
		/// </summary>
		protected override void OnViewLoaded(object view)
		{
			if (_isViewLoaded)
				throw new SystemException("ERROR");

			_isViewLoaded = true;
			_view.OnModelLoaded(this);

			EnsureContextResources();
			RebuildView();

			ViewLoaded?.Invoke(this, new ViewAttachedEventArgs { View = _view });
		}
		/// <summary>
		/// Private event, raised only from OnViewLoaded and consumed only by WaitViewLoadedAsync.
		/// </summary>
		private event EventHandler<ViewAttachedEventArgs> ViewLoaded;
		public override object GetView(object context = null)
		{
			return _view;
		}

		public bool IsViewLoaded => _isViewLoaded;

		/// <summary>
		/// Returns an already completed task if the view is loaded; otherwise a one-shot handler
		/// unsubscribes itself and completes the task on ViewLoaded.
		/// </summary>
		public Task WaitViewLoadedAsync()
		{
			var taskSource = new TaskCompletionSource<object>();

			if (_isViewLoaded)
			{
				taskSource.SetResult(null);
				return taskSource.Task;
			}

			void SourceHandler(object s, ViewAttachedEventArgs e)
			{
				ViewLoaded -= SourceHandler;
				taskSource.SetResult(null);
			}
			ViewLoaded += SourceHandler;

			return taskSource.Task;
		}

		public int ContextResourcesIndex
		{
			get => _contextResourcesIndex;
			set => SetContextResources(value, false);
		}

		/// <summary>
		/// Negative indexes become -1; others are normalized by the manager. Only the index is
		/// stored unless toLoadResources is true; otherwise it takes effect at the next
		/// EnsureContextResources, such as on view load.
		/// </summary>
		public void SetContextResources(int index, bool toLoadResources)
		{
			index = index >= 0 ? _contextResourceManager.GetValidIndex(index) : -1;

			if (index == _contextResourcesIndex)
				return;

			_contextResourcesIndex = index;

			if (!toLoadResources)
				return;

			EnsureContextResources();
		}
		/// <summary>
		/// Moves to the next index, wrapping to 0: with Count 3, index 2 becomes 3 and then 0, and
		/// -1 becomes 0. Unlike SetContextResources it always stores the result.
		/// </summary>
		public void ShiftContextResources(bool toLoadResources = true)
		{
			var newIndex = _contextResourcesIndex + 1;

			if (newIndex < 0 || newIndex >= _contextResourceManager.Count)
				newIndex = 0;

			newIndex = _contextResourceManager.GetValidIndex(newIndex);

			_contextResourcesIndex = newIndex;

			if (!toLoadResources)
				return;

			EnsureContextResources();
		}
		public void RemoveContextResources()
		{
			_contextResourcesIndex = -1;
			EnsureContextResources();
		}
		/// <summary>
		/// Does nothing before the view loads; the loaded index comparison makes repeated calls
		/// cheap. A null dictionary from TryGetDictionary just empties the parent.
		/// </summary>
		public void EnsureContextResources()
		{
			if (!IsViewLoaded)
				return;

			var index = _contextResourcesIndex;

			if (index == _loadedContextResourcesIndex)
				return;

			ReplaceViewContextResources(index < 0 ? null : _contextResourceManager.TryGetDictionary(index));
			_loadedContextResourcesIndex = index;
		}

		/// <summary>
		/// The parent dictionary is created lazily and added to the view once, so later swaps only
		/// replace its merged child and keep its place in the view's merged list; BeginInit/EndInit
		/// batch the clear and add.
		/// </summary>
		private void ReplaceViewContextResources(ResourceDictionary resourceDictionary)
		{
			if (ReferenceEquals(_contextDictionaryParent, null))
			{
				if (ReferenceEquals(resourceDictionary, null))
					return;

				_contextDictionaryParent = new ResourceDictionary();
				_view.Resources.MergedDictionaries.Add(_contextDictionaryParent);
			}

			_contextDictionaryParent.BeginInit();

			_contextDictionaryParent.MergedDictionaries.Clear();

			if (resourceDictionary != null)
				_contextDictionaryParent.MergedDictionaries.Add(resourceDictionary);

			_contextDictionaryParent.EndInit();
		}

		#region Members declarations

		protected IInfrastructure Infr;

		private readonly bool _isTemplate;
		private bool _isViewLoaded;

		private readonly GridBarItemContainer _itemContainer;

		private IGridBarView _view;
		/// <summary>
		/// Occupancy indexed [row, col] with design dimensions; null means no cell is marked, and
		/// it is created on the first marking.
		/// </summary>
		private bool[,] _fillMap;
		/// <summary>
		/// Design counts bound every placement check, HitTest and fill map write.
		/// </summary>
		private int _designRowCount;
		private int _designColCount;
		/// <summary>
		/// Extents of kept items, used to size the grid outside design mode.
		/// </summary>
		private int _resultRowCount;
		private int _resultColCount;
		private bool _isDesignMode;
		private Dock _dock;
		private bool _isHorizontal;

		private ResourceDictionary _contextDictionaryParent;

		#endregion
		#region Items

		public IObservableCollection<IGridBarItem> Items => _itemContainer.Items;

		/// <summary>
		/// Does not check space; callers are expected to test IsAvailableSpace first. Marks the
		/// item's cells and notifies the shell in UI mode.
		/// </summary>
		public IGridBarItem AddItem(ICellDocument doc, int row, int col, bool uiMode = true)
		{
			var ret = AddItemCore(doc, row, col);
			FillMap_SetValue(true, row, col, doc.RowSpan, doc.ColSpan);

			if (!uiMode)
				return ret;

			Infr.Shell.OnBarItemAdded(ret);
			return ret;
		}
		/// <summary>
		/// Leaves the fill map untouched; template bars only store the item, others activate it
		/// through the container.
		/// </summary>
		public IGridBarItem AddItemCore(ICellDocument doc, int row, int col)
		{
			ArgumentNullException.ThrowIfNull(doc, "doc");
			var item = new GridBarItem(this, _isTemplate, doc) { YIndex = row, XIndex = col };

			if (_isTemplate)
				Items.Add(item);
			else
				_itemContainer.ActivateItem(item);

			return item;
		}
		public void RemoveItemWithConfirm(IGridBarItem item)
		{
			if (Infr.WindowModalService.Confirm(new ConfirmDialogOptions { Title = "Удаление виджета", Content = "Подтвердите удаление виджета с панели", OkButtonContent = "Удалить виджет" }))
				RemoveItem(item, true);
		}
		/// <summary>
		/// Frees the cells at the item's current position and spans, so its indexes must not change
		/// before removal.
		/// </summary>
		public void RemoveItem(IGridBarItem item, bool uiMode = true)
		{
			_itemContainer.DeactivateItem(item, true);
			FillMap_SetValue(false, item.YIndex, item.XIndex, item.Document.RowSpan, item.Document.ColSpan);

			if (!uiMode)
				return;

			Infr.Shell.OnBarItemRemoved(item);
		}
		/// <summary>
		/// Deactivating the container with close clears it; the container is then reactivated so it
		/// accepts new items, and the fill map is dropped.
		/// </summary>
		public void RemoveItems(bool uiMode = true)
		{
			((IDeactivate)_itemContainer).Deactivate(true);

			if (Items.Count > 0)
			{
				JoLog.Write(LogEventLevel.Information, 99, 10, () => "what a fuck");
				Items.Clear();
			}

			_fillMap = null;

			((IActivate)_itemContainer).Activate();

			if (!uiMode)
				return;

			Infr.Shell.OnBarModified(this);
		}
		/// <summary>
		/// Ignores items of other bars and moves to the same cell; space is not checked and the
		/// view is not rebuilt, only the whole fill map is recomputed from Items.
		/// </summary>
		public void MoveItem(IGridBarItem item, int row, int col)
		{
			if (!ReferenceEquals(item.Owner, this))
				return;

			if (item.YIndex == row && item.XIndex == col)
				return;

			item.YIndex = row;
			item.XIndex = col;

			FillMap_Refresh();
		}

		public ICommand ItemRemoveCommand { get; }

		#endregion
		#region View methods

		private void EnsureIsDesignModeProceeded()
		{
			RebuildView();
		}
		/// <summary>
		/// Negative widths clamp to 0, and a width of 0 makes the rebuild remove every item.
		/// </summary>
		public void ApplyDimensions(int widthInCells)
		{
			if (widthInCells <= 0)
				widthInCells = 0;

			if (WidthInCells == widthInCells)
				return;

			WidthInCells = widthInCells;

			RebuildView();
			Items.Refresh();

			Infr.Shell.OnBarModified(this);
		}
		/// <summary>
		/// Predicts removals only when shrinking. For example, on a horizontal bar shrinking to 2,
		/// an item at row 1 with RowSpan 2 reaches 3 &gt; 2 and is counted; a width of 0 counts
		/// every item.
		/// </summary>
		public void TestApplyDimensions(int widthInCells, out int itemCountWillBeRemoved)
		{
			itemCountWillBeRemoved = 0;

			if (widthInCells <= 0)
				widthInCells = 0;

			if (widthInCells >= WidthInCells)
				return;

			if (widthInCells == 0)
			{
				itemCountWillBeRemoved = _itemContainer.Items.Count;
				return;
			}

			foreach (var it in _itemContainer.Items)
			{
				if (_isHorizontal)
				{
					// Counts the items whose cross-axis extent would go past the new width.
					if (it.YIndex + it.Document.RowSpan > widthInCells)
						itemCountWillBeRemoved++;
				}
				else
				{
					if (it.XIndex + it.Document.ColSpan > widthInCells)
						itemCountWillBeRemoved++;
				}
			}
		}
		/// <summary>
		/// Must run on the UI dispatcher thread; it returns quietly until a view with a grid
		/// exists. Init brackets batch the layout changes.
		/// </summary>
		private void RebuildView()
		{
			if (!UiUtil.UiDispatcher.CheckAccess())
				throw new BelbenoException("not UI-thread", default(bool?));

			var grid = _view?.Grid;
			if (grid == null)
				return;

			grid.BeginInit();

			CoerceItemsConsistency();
			ReconfigureView();

			grid.EndInit();
		}
		/// <summary>
		/// Resets all layout state and derives design counts from WidthInCells (a horizontal bar is
		/// WidthInCells rows by 100 columns). Each item is checked against the cells marked by
		/// earlier items; failures are removed and hidden.
		/// </summary>
		private void CoerceItemsConsistency()
		{
			// Все незарегистрированные элементы убираем их панели, сбрасываем _fillMap

			_fillMap = null;

			_designRowCount = 0;
			_designColCount = 0;
			_resultColCount = 0;
			_resultRowCount = 0;
			_splitIndex = -1;

			if (WidthInCells <= 0)
			{
				RemoveItems(false);
				return;
			}

			if (_isHorizontal)
			{
				_designRowCount = WidthInCells;
				_designColCount = 100;
			}
			else
			{
				_designColCount = WidthInCells;
				_designRowCount = 100;
			}

			// Snapshot, because RemoveItem changes the container while looping.
			var itemArray = _itemContainer.Items.ToArray();

			foreach (var item in itemArray)
			{
				item.Visible = true;

				var itemRow = item.YIndex;
				var itemCol = item.XIndex;
				var itemRowSpan = item.Document.RowSpan;
				var itemColSpan = item.Document.ColSpan;

				// Границы

				var boundsOk = IsAvailableSpace(itemRow, itemCol, itemRowSpan, itemColSpan);

				if (!boundsOk)
				{
					RemoveItem(item, false);
					item.Visible = false;

					// RemoveItem clears the failed item's whole rectangle, which can include cells
					// of earlier kept items, so those are marked again.
					foreach (var kept in itemArray.TakeWhile(it => !ReferenceEquals(it, item)))
					{
						if (kept.Visible)
							FillMap_SetValue(true, kept.YIndex, kept.XIndex, kept.Document.RowSpan, kept.Document.ColSpan);
					}

					continue;
				}

				// дорисуем значения в _fillMap

				var itemRowBottom = itemRow + itemRowSpan;
				// For example, col 3 with ColSpan 2 gives 5, so the final grid needs at least 5
				// columns.
				var itemRightColumn = itemCol + itemColSpan;

				if (_resultColCount < itemRightColumn)
					_resultColCount = itemRightColumn;

				if (_resultRowCount < itemRowBottom)
					_resultRowCount = itemRowBottom;

				// The split ends up at the nearest far-axis start among far-aligned items.
				if (item.IsFarAlign)
				{
					var farIndex = _isHorizontal ? itemCol : itemRow;

					if ((_splitIndex == -1) || (_splitIndex > farIndex))
						_splitIndex = farIndex;
				}

				FillMap_SetValue(true, itemRow, itemCol, itemRowSpan, itemColSpan);
			}

			// Design mode and bars without far-aligned items keep every item where it is.
			if (_isDesignMode
				|| _splitIndex == -1)
			{
				return;
			}

			// Все IsFarAlign дальше splitIndex перемещаем на splitIndex, остальные удаляем
			foreach (var item in itemArray)
			{
				// Items at or past the split become far-aligned; items starting before it but
				// crossing it are hidden yet stay in Items. With split 6 on a horizontal bar, col
				// 4 span 3 reaches 7 > 6 and is hidden.
				if (!item.Visible)
					continue;

				var itemRow = item.YIndex;
				var itemCol = item.XIndex;

				var farIndex = _isHorizontal ? itemCol : itemRow;

				if (farIndex >= _splitIndex)
				{
					item.IsFarAlign = true;
					continue;
				}

				var itemRowBottom = itemRow + item.Document.RowSpan;
				var itemRightColumn = itemCol + item.Document.ColSpan;

				var farBound = _isHorizontal ? itemRightColumn : itemRowBottom;

				if (farBound > _splitIndex)
					item.Visible = false;
			}
		}
		/// <summary>
		/// In final mode, items at or past the split move one cell further to skip the star spacer:
		/// with split 4, XIndex 5 maps to GridColumn 6 and XIndex 3 stays 3.
		/// </summary>
		private void ReconfigureView()
		{
			var grid = _view?.Grid;
			if (grid == null)
				return;

			grid.ColumnDefinitions.Clear();
			grid.RowDefinitions.Clear();

			if (_isDesignMode)
			{
				AddColumns(grid, _designColCount, -1);
				AddRows(grid, _designRowCount, -1);

				foreach (var item in _itemContainer.Items)
				{
					item.GridColumn = item.XIndex;
					item.GridRow = item.YIndex;
				}

				return;
			}

			var splitColIndex = -1;
			var splitRowIndex = -1;

			if (_isHorizontal)
				splitColIndex = _splitIndex;
			else
				splitRowIndex = _splitIndex;

			AddColumns(grid, _resultColCount, splitColIndex);
			AddRows(grid, _resultRowCount, splitRowIndex);

			foreach (var item in _itemContainer.Items)
			{
				item.GridColumn = splitColIndex == -1 || item.XIndex < splitColIndex ? item.XIndex : item.XIndex + 1;
				item.GridRow = splitRowIndex == -1 || item.YIndex < splitRowIndex ? item.YIndex : item.YIndex + 1;
			}
		}
		/// <summary>
		/// Adds count fixed cells, plus a star column at splitIndex when there is a split, giving
		/// count + 1 columns.
		/// </summary>
		private static void AddColumns(Grid grid, int count, int splitIndex)
		{
			if (splitIndex == -1)
			{
				for (var i = 0; i < count; i++)
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = CoreVars.BarCellGridLength });

				return;
			}

			for (var i = 0; i < splitIndex; i++)
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = CoreVars.BarCellGridLength });

			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // resizer spike

			for (var i = splitIndex; i < count; i++)
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = CoreVars.BarCellGridLength });
		}
		/// <summary>
		/// Row counterpart of AddColumns, with the star row at splitIndex.
		/// </summary>
		private static void AddRows(Grid grid, int count, int splitIndex)
		{
			if (splitIndex == -1)
			{
				for (var i = 0; i < count; i++)
					grid.RowDefinitions.Add(new RowDefinition { Height = CoreVars.BarCellGridLength });
				return;
			}

			for (var i = 0; i < splitIndex; i++)
				grid.RowDefinitions.Add(new RowDefinition { Height = CoreVars.BarCellGridLength });

			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			for (var i = splitIndex; i < count; i++)
				grid.RowDefinitions.Add(new RowDefinition { Height = CoreVars.BarCellGridLength });
		}

		#endregion
		/// <summary>
		/// Copies width, resource index and items, sharing the template's documents, with
		/// notifications suspended. The finally block re-enables notifications, reactivates and
		/// notifies the shell even when copying throws.
		/// </summary>
		public void ApplyNewContent(IGridBar templateBar)
		{
			if (templateBar == null)
				return;

			try
			{
				Items.IsNotifying = false;

				((IDeactivate)_itemContainer).Deactivate(true);

				if (Items.Count > 0)
				{
					JoLog.Write(LogEventLevel.Information, 99, 10, () => "what a fuck");
					Items.Clear();
				}

				WidthInCells = templateBar.WidthInCells;
				// The setter only stores the index; EnsureContextResources below merges it.
				ContextResourcesIndex = templateBar.ContextResourcesIndex;

				foreach (var item in templateBar.Items)
					AddItemCore(item.Document, item.YIndex, item.XIndex).IsFarAlign = item.IsFarAlign;

				RebuildView();
				EnsureContextResources();
			}
			finally
			{
				Items.IsNotifying = true;
				Items.Refresh();

				ForceActivateContent();
				Infr.Shell.OnBarModified(this);
			}
		}
		/// <summary>
		/// Activates the bar, the container, and each item together with its document.
		/// </summary>
		public void ForceActivateContent()
		{
			((IActivate)this).Activate();
			((IActivate)_itemContainer).Activate();

			Items.ForEach(it =>
			{
				_itemContainer.ActivateItem(it);
				it.Document?.Activate();
			});
		}

		#region Item position check

		/// <summary>
		/// Rejects positions outside the design grid, for example row 1 with RowSpan 2 on a 2-row
		/// bar, since 3 &gt; 2. A null map means nothing is occupied.
		/// </summary>
		public bool IsAvailableSpace(int row, int col, int rowSpan, int colSpan)
		{
			// если _fillMap == null, значит это добавление первого элемента
			// проверяем только границы

			if (row < 0 || col < 0 || rowSpan < 1 || colSpan < 1 || row + rowSpan > _designRowCount || col + colSpan > _designColCount)
				return false;

			if (_fillMap == null) // Значит это добавление первого элемента
				return true;

			for (var i = row; i < row + rowSpan; i++)
			{
				for (var j = col; j < col + colSpan; j++)
				{
					if (_fillMap[i, j])
						return false;
				}
			}

			return true;
		}
		/// <summary>
		/// The moving item's own cells are cleared during the scan so it may overlap its current
		/// place, and the finally block marks them again even on an early false. Items of other
		/// bars are ignored.
		/// </summary>
		public bool IsAvailableSpaceEx(int row, int col, int rowSpan, int colSpan, IGridBarItem movingItem)
		{
			// если _fillMap == null, значит это добавление первого элемента
			// проверяем только границы

			if (row < 0 || col < 0 || rowSpan < 1 || colSpan < 1 || row + rowSpan > _designRowCount || col + colSpan > _designColCount)
				return false;

			if (_fillMap == null) // Значит это добавление первого элемента
				return true;

			if (movingItem != null && !ReferenceEquals(movingItem.Owner, this))
				movingItem = null;

			if (movingItem != null)
				FillMap_SetValue(false, movingItem.YIndex, movingItem.XIndex, movingItem.Document.RowSpan, movingItem.Document.ColSpan);

			try
			{
				for (var i = row; i < row + rowSpan; i++)
				{
					for (var j = col; j < col + colSpan; j++)
					{
						if (_fillMap[i, j])
							return false;
					}
				}
			}
			finally
			{
				if (movingItem != null)
					FillMap_SetValue(true, movingItem.YIndex, movingItem.XIndex, movingItem.Document.RowSpan, movingItem.Document.ColSpan);
			}

			return true;
		}

		/// <summary>
		/// Rebuilds from every item in Items, hidden ones included; it stays null while design
		/// counts are zero.
		/// </summary>
		private void FillMap_Refresh()
		{
			_fillMap = null;

			if (_designRowCount <= 0 || _designColCount <= 0)
				return;

			foreach (var item in Items)
				FillMap_SetValue(true, item.YIndex, item.XIndex, item.Document.RowSpan, item.Document.ColSpan);
		}
		/// <summary>
		/// Ignores starts outside the grid and clips spans at its edge; clearing on a null map is a
		/// no-op.
		/// </summary>
		private void FillMap_SetValue(bool value, int row, int col, int rowSpan, int colSpan)
		{
			if (row < 0 || col < 0 || rowSpan < 1 || colSpan < 1 || row >= _designRowCount || col >= _designColCount)
				return;

			if (_fillMap == null)
			{
				if (!value)
					return;

				_fillMap = new bool[_designRowCount, _designColCount];
			}

			var bottomRow = Math.Min(row + rowSpan - 1, _designRowCount - 1);
			var rightCol = Math.Min(col + colSpan - 1, _designColCount - 1);

			for (var i = row; i <= bottomRow; i++)
			{
				for (var j = col; j <= rightCol; j++)
					_fillMap[i, j] = value;
			}
		}
		/// <summary>
		/// Converts a point in view pixels to (row, col) by truncating division by the cell length:
		/// with length 40, point (85, 30) gives (0, 2). Points outside the design grid give (-1,
		/// -1).
		/// </summary>
		public (int, int) HitTest(Point point)
		{
			// Возвращаем Row, Col

			if (_designRowCount <= 0 || _designColCount <= 0 || point.X < 0 || point.Y < 0)
				return (-1, -1);

			var col = (int)Math.Truncate(point.X / CoreVars.BarCellLength);

			if (col >= _designColCount)
				return (-1, -1);

			var row = (int)Math.Truncate(point.Y / CoreVars.BarCellLength);

			if (row >= _designRowCount)
				return (-1, -1);

			return new(row, col);
		}

		#endregion
		#region Align logic

		/// <summary>
		/// With the smart method every item is realigned around the toggled one. When the item
		/// turns far, items starting at its far index or later become far; when it turns near, the
		/// threshold is index + 1, so for XIndex 5 only items at column 6 or later stay far. The
		/// view is not rebuilt.
		/// </summary>
		public void ToggleAlign(IGridBarItem barItem, bool isSmartMethod)
		{
			var isFarAlign = !barItem.IsFarAlign;
			barItem.IsFarAlign = isFarAlign;

			if (!isSmartMethod)
				return;

			int farIndex;
			farIndex = _isHorizontal ? barItem.XIndex : barItem.YIndex;

			// Для прямых - строка/col прямого кнпчая на вершине
			// для дальних - над строкой/колонкой дальнего

			if (!isFarAlign)
				farIndex += 1;

			foreach (var it in _itemContainer.Items)
			{
				int thisFarIndex;

				if (_isHorizontal)
					thisFarIndex = it.XIndex;
				else
					thisFarIndex = it.YIndex;

				it.IsFarAlign = thisFarIndex >= farIndex;
			}
		}

		#endregion

		/// <summary>
		/// Only empties Items; the fill map and container activation are left as they are.
		/// </summary>
		public void Clear()
		{
			Items.Clear();
		}
		/// <summary>
		/// Removes, with shell notification, every item starting strictly after the given item on
		/// the far axis; the given item stays. Snapshot, because removal changes Items.
		/// </summary>
		public void ClearFar(IGridBarItem fromBarItem)
		{
			int farIndex;
			farIndex = _isHorizontal ? fromBarItem.XIndex : fromBarItem.YIndex;

			foreach (var it in Items.ToArray())
			{
				int thisFarIndex;

				if (_isHorizontal)
					thisFarIndex = it.XIndex;
				else
					thisFarIndex = it.YIndex;

				if (thisFarIndex > farIndex)
					RemoveItem(it);
			}
		}

		/// <summary>
		/// Closes the bar by deactivating it with close set.
		/// </summary>
		public void Close()
		{
			((IDeactivate)this).Deactivate(true);
		}
	}

	/// <summary>
	/// ListBox that wraps each item in a GridBarControlItem unless the item already is one.
	/// </summary>
	[StyleTypedProperty(Property = nameof(ItemContainerStyle), StyleTargetType = typeof(GridBarControlItem))]
	public class GridBarControl : ListBox
	{
		public static readonly DependencyProperty IsDesignModeProperty = DependencyProperty.Register(nameof(IsDesignMode), typeof(bool), typeof(GridBarControl), new PropertyMetadata(BooleanBoxes.FalseBox));
		public bool IsDesignMode
		{
			get => (bool)GetValue(IsDesignModeProperty);
			set => SetValue(IsDesignModeProperty, value);
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is GridBarControlItem;
		}
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new GridBarControlItem();
		}
		/// <summary>
		/// Each container gets its own one-way binding from this control's IsDesignMode, and
		/// ClearContainerForItemOverride removes it when the container is released.
		/// </summary>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			// Чтобы каждый общался со своим свойством

			base.PrepareContainerForItemOverride(element, item);

			if (element is GridBarControlItem cit)
			{
				cit.SetBinding(GridBarControlItem.IsDesignModeInternalProperty, new Binding(nameof(IsDesignMode))
				{
					Source = this,
					Mode = BindingMode.OneWay,
				});
			}
		}
		protected override void ClearContainerForItemOverride(DependencyObject element, object item)
		{
			if (element is GridBarControlItem cit)
				BindingOperations.ClearBinding(cit, GridBarControlItem.IsDesignModeInternalProperty);

			base.ClearContainerForItemOverride(element, item);
		}

		protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);
		}
	}
}
