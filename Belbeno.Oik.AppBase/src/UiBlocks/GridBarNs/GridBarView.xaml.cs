/*
 * Handles design-mode drag and drop of bar items on a grid bar, acting both as the drag source and
 * as the drop target. A press followed by a move of more than 4 units starts DoDragDrop. If that
 * drag ends with no effect and Escape was not pressed, the item is removed after confirmation. On
 * the target side, DragEnter records what is being dragged and its cell span, DragOver hit-tests
 * the grid and checks for free space, and Drop moves, copies or creates the item. The new item
 * then becomes the design item. All drag state lives in fields shared by these handlers, and
 * OnModelLoaded must run first because it finds the template parts they draw on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Tin.Core.Commands;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Telerik.Windows;
using Belbeno.Oik.Utils;
using Caliburn.Micro;
using Serilog.Events;

namespace AppBaseNs.UiBlocks.GridBarNs
{
public partial class GridBarView : IGridBarView
{
readonly IInfrastructure _infr;
IGridBar _viewModel;
GridBarControlPanel _grid;
UIElement _dropLayer;
Canvas _dropCanvas;
System.Windows.Shapes.Rectangle _dropRectangle;
/// <summary>
/// Set only in DragEnter; DragOver and Drop do nothing while it is false.
/// </summary>
bool _dropVictimGot;
IGridBarItem _dropBarItem;
ICellDocument _dropWidget;
bool _dropWidgetIsIndependent;
int _dropRowSpan, _dropColSpan;
int _dropRow, _dropCol;
/// <summary>
/// Id of the last drag operation seen, so that re-entering during the same drag keeps the current
/// presentation.
/// </summary>
int _dropOperationId;
DragDropEffects _dropEffect;
/// <summary>
/// Last cell and effect that had free space, used as a fallback when the cell under the cursor does
/// not fit.
/// </summary>
int _memDropRow, _memDropCol;
DragDropEffects _memDropEffect;
Point _origCursorLocation;
bool _isPressTracked;
bool _isDragStarted;
bool _dragEscapePressed;

public GridBarControlPanel Grid
	{
	get { return _grid; }
	}

ResourceDictionary IGridBarView.Resources
	{
	get { return Resources; }
	}

public GridBarView()
	{
	InitializeComponent();
	_infr = IoC.Get<IInfrastructureInternal>();
	}

void IGridBarView.OnModelLoaded(IGridBar viewModel)
	{
	// The viewModel argument is not used; the model comes from DataContext, and a DataContext that
	// is not an IGridBar throws.
	_viewModel = DataContext as IGridBar;
	ArgumentNullException.ThrowIfNull(_viewModel, "IGridBar");
	// Each template part is required, and a missing one throws before any drag handler can use the
	// null field.
	var o = GridBarControl.Template.FindName("PART_ItemsHost", GridBarControl);
	ArgumentNullException.ThrowIfNull(o, "PART_ItemsHost");
	_grid = (GridBarControlPanel)o;
	o = GridBarControl.Template.FindName("PART_DropLayer", GridBarControl);
	ArgumentNullException.ThrowIfNull(o, "PART_DropLayer");
	_dropLayer = (UIElement)o;
	o = GridBarControl.Template.FindName("PART_DropCanvas", GridBarControl);
	ArgumentNullException.ThrowIfNull(o, "PART_DropCanvas");
	_dropCanvas = (Canvas)o;
	o = GridBarControl.Template.FindName("PART_DropRectangle", GridBarControl);
	ArgumentNullException.ThrowIfNull(o, "PART_DropRectangle");
	_dropRectangle = (System.Windows.Shapes.Rectangle)o;
	}

void Main_OnDragEnter(object sender, DragEventArgs e)
	{
	JoLog.Write(LogEventLevel.Information, 11, 10, () => $"DragEnter source={CoreUtils.ToString(e.Source)} orig_source={CoreUtils.ToString(e.OriginalSource)} sender={CoreUtils.ToString(sender)}", null, false);
	e.Handled = true;	//	+++ not call this to show 'no' cursor
	e.Effects = _dropEffect = DragDropEffects.None;
	_dropVictimGot = false;
	// Outside design mode nothing is accepted, and the effect stays None.
	if (!GridBarControl.IsDesignMode)
		return;

	_dropBarItem = null;
	_dropWidget = null;
	// Formats are tested in order, so a bar item wins over a widget, and a widget wins over a
	// factory.
	if (e.Data.GetDataPresent(AppDataFormats.BarItem))
		{
		_dropBarItem = (IGridBarItem)e.Data.GetData(AppDataFormats.BarItem);
		if (null == _dropBarItem)
			return;
		_dropRowSpan = _dropBarItem.Document.RowSpan;
		_dropColSpan = _dropBarItem.Document.ColSpan;
		_dropVictimGot = true;
		}
	else if (e.Data.GetDataPresent(AppDataFormats.Widget))
		{
		_dropWidget = e.Data.GetData(AppDataFormats.Widget) as ICellDocument;
		if (null == _dropWidget)
			return;
		// A widget that cannot take the bar-item role is rejected and _dropVictimGot stays false.
		if (!_dropWidget.PotentialDocumentRoles.HasFlag(DocumentRoles.BarItem))
			return;
		_dropWidgetIsIndependent = e.Data.GetDataPresent(AppDataFormats.IndependentInstanceFlag);
		_dropRowSpan = _dropWidget.RowSpan;
		_dropColSpan = _dropWidget.ColSpan;
		_dropVictimGot = true;
		}
	else if (e.Data.GetDataPresent(AppDataFormats.WidgetFactory) && e.Data.GetDataPresent(AppDataFormats.Widget4BarFlag))
		{
		_dropRowSpan = ConvertUtils.ToInt(e.Data.GetData(AppDataFormats.RowSpan), 1);
		_dropColSpan = ConvertUtils.ToInt(e.Data.GetData(AppDataFormats.ColSpan), 1);
		_dropVictimGot = true;
		}
	if (!_dropVictimGot)
		return;

	_dropRow = _dropCol = -1;
	var operationId = AppDataFormats.EnsureId(e.Data);
	var sameOperation = operationId > 0 && operationId == _dropOperationId;
	_dropOperationId = operationId;
	// Re-entry during the same drag only shows the canvas again and keeps the memo, rectangle size
	// and position.
	if (sameOperation)
		{
		_dropCanvas.Visibility = Visibility.Visible;
		return;
		}

	// A new drag clears the memo and sizes the rectangle by span; a ColSpan of 3 and a RowSpan of
	// 2 give a width of 3 × BarCellLength and a height of 2 × BarCellLength.
	_memDropCol = _memDropRow = -1;
	_dropRectangle.Width = _dropColSpan * CoreVars.BarCellLength;
	_dropRectangle.Height = _dropRowSpan * CoreVars.BarCellLength;
	var cursorLocation = e.GetPosition(_dropCanvas);
	RedrawDropPresentation(cursorLocation);
	_dropCanvas.Visibility = Visibility.Visible;
	}

void Main_OnDragLeave(object sender, DragEventArgs e)
	{
	JoLog.Write(LogEventLevel.Information, 11, 10, () => $"DragLeave source={CoreUtils.ToString(e.Source)} orig_source={CoreUtils.ToString(e.OriginalSource)} sender={CoreUtils.ToString(sender)}", null, false);
	_dropBarItem = null;
	_dropWidget = null;
	_dropCanvas.Visibility = Visibility.Hidden;
	}

void Main_OnDragOver(object sender, DragEventArgs e)
	{
	e.Handled = true;	//	+++ not call this to show 'no' cursor
	e.Effects = _dropEffect = DragDropEffects.None;
	if (!_dropVictimGot)
		return;

	_dropRow = _dropCol = -1;
	var available = false;
	var cursorLocation = e.GetPosition(_dropCanvas);
	(int Row, int Col)hr = _viewModel.HitTest(cursorLocation);
	if (hr.Col >= 0)
		{ _dropCol = hr.Col; _dropRow = hr.Row;
		var allowedDde = ResolveDragDropEffect(e);
		switch (allowedDde)
			{
			case DragDropEffects.Copy:
				if (_viewModel.IsAvailableSpace(_dropRow, _dropCol, _dropRowSpan, _dropColSpan))
					{
					available = true;
					e.Effects = _dropEffect = allowedDde;
					_memDropEffect = _dropEffect; _memDropCol = _dropCol; _memDropRow = _dropRow;
					}
				else if (_memDropCol != -1 && _memDropEffect == allowedDde)
					{
					_dropCol = _memDropCol; _dropRow = _memDropRow;
					if (_viewModel.IsAvailableSpace(_dropRow, _dropCol, _dropRowSpan, _dropColSpan))
						{ available = true;
						e.Effects = _dropEffect = allowedDde;
						}
					}
				break;
			case DragDropEffects.Move:
				// Unlike the Copy case, the space check also receives the dragged item, which is
				// null for widget and factory drags.
				if (_viewModel.IsAvailableSpaceEx(_dropRow, _dropCol, _dropRowSpan, _dropColSpan, _dropBarItem))
					{ available = true;
					e.Effects = _dropEffect = allowedDde;
					//	Update memo
					_memDropEffect = _dropEffect; _memDropCol = _dropCol; _memDropRow = _dropRow;
					}
				else if (_memDropCol != -1 && _memDropEffect == allowedDde)
					{
					_dropCol = _memDropCol; _dropRow = _memDropRow;
					if (_viewModel.IsAvailableSpaceEx(_dropRow, _dropCol, _dropRowSpan, _dropColSpan, _dropBarItem))
						{ available = true;
						e.Effects = _dropEffect = allowedDde;
						}
					}
				break;
			default:
				break;
			}
		}
	//	Update presentation
	var rectangleLeft = double.NaN;
	var rectangleTop = double.NaN;
	if (available)
		{
		rectangleLeft = _dropCol * CoreVars.BarCellLength;
		rectangleTop = _dropRow * CoreVars.BarCellLength;
		}
	// NaN coordinates make RedrawDropPresentation place the rectangle at the cursor instead of on
	// a cell.
	RedrawDropPresentation(cursorLocation, rectangleLeft, rectangleTop);
	}

/// <summary>
/// Move is preferred when allowed; Copy is chosen only when Move is not allowed, or when both are
/// allowed and Ctrl is held. For example, AllowedEffects of Copy|Move with Ctrl down gives Copy.
/// </summary>
static DragDropEffects ResolveDragDropEffect(DragEventArgs e)
	{
	#pragma warning disable IDE0046
	DragDropEffects r = DragDropEffects.None;
	if ((e.AllowedEffects & DragDropEffects.Move) != 0)
		{ r = DragDropEffects.Move;
		if ((e.AllowedEffects & DragDropEffects.Copy) != 0)
			if ((e.KeyStates & DragDropKeyStates.ControlKey) != 0)
				r = DragDropEffects.Copy;
		}
	else if ((e.AllowedEffects & DragDropEffects.Copy) != 0)
		r = DragDropEffects.Copy;
	return r;
	}

void Main_OnDrop(object sender, DragEventArgs e)
	{
	JoLog.Write(LogEventLevel.Information, 11, 10, () => $"Drop {e.Effects}", null, false);
	e.Handled = true;	//	*** Required to resolve cursor feedback
	e.Effects = DragDropEffects.None;
	_dropCanvas.Visibility = Visibility.Hidden;
	// _dropCol is set whenever DragOver hit a cell, even if no space was found; for bar items the
	// recorded _dropEffect then stays None and the switch does nothing.
	if (!_dropVictimGot || _dropCol < 0)
		return;
	IGridBarItem newlyAdded = _dropBarItem;
	if (null != _dropBarItem)
		{
		var currentBar = _dropBarItem.Owner;
		switch (_dropEffect)
			{
			case DragDropEffects.Copy:
				newlyAdded = CopyAndDrop(_dropBarItem.Document, e);
				break;
			case DragDropEffects.Move:
				// Within the same bar the item is repositioned; from another bar it is removed
				// from its owner and its document is added here.
				if (_viewModel == currentBar)
					{
					_viewModel.MoveItem(_dropBarItem, _dropRow, _dropCol);
					e.Effects = DragDropEffects.Move;
					}
				else
					{
					if (currentBar == null)
						break;
					currentBar.RemoveItem(_dropBarItem, true);
					newlyAdded = _viewModel.AddItem(_dropBarItem.Document, _dropRow, _dropCol, true);
					e.Effects = DragDropEffects.Move;
					}
				break;
			default:
				break;
			}
		}
	else if (null != _dropWidget)
		{//	Widget
		// A widget not flagged as an independent instance is cloned; an independent one is added
		// as it is.
		if (!_dropWidgetIsIndependent)
			{//	Copy
			newlyAdded = CopyAndDrop(_dropWidget, e);
			}
		else
			{//	Move
			newlyAdded = _viewModel.AddItem(_dropWidget, _dropRow, _dropCol, true);
			e.Effects = DragDropEffects.Copy;
			}
		}
	else
		{//	Factory
		var factoryId = e.Data.GetData(AppDataFormats.FactoryIdAsVarKey) as VarKey;
		if (VarKey.IsNull(factoryId))
			return;
		var widget = _infr.MakeCellDocument(factoryId);
		if (null == widget)
			return;
		newlyAdded = _viewModel.AddItem(widget, _dropRow, _dropCol, true);
		e.Effects = DragDropEffects.Copy;
		}
	// The dragged item, the clone or the new document's item becomes the design item.
	if (newlyAdded != null)
		_infr.Shell.SetBarsDesignItem(newlyAdded);
	}

/// <summary>
/// Leaves the effect None unless the clone succeeds and is added, and returns whatever AddItem
/// returns.
/// </summary>
IGridBarItem CopyAndDrop(ICellDocument sampleDocument, DragEventArgs e)
	{
	e.Effects = DragDropEffects.None;
	if (null == sampleDocument)
		return null;
	var item = _infr.Clone(sampleDocument) as ICellDocument;
	if (null == item)
		return null;
	var r = _viewModel.AddItem(item, _dropRow, _dropCol, true);
	e.Effects = DragDropEffects.Copy;
	return r;
	}

void RedrawDropPresentation(Point cursorLocation, double rectangleLeft = double.NaN, double rectangleTop = double.NaN)
	{
	if (double.IsNaN(rectangleLeft))
		rectangleLeft = cursorLocation.X;
	if (double.IsNaN(rectangleTop))
		rectangleTop = cursorLocation.Y;
	Canvas.SetLeft(_dropRectangle, rectangleLeft);
	// Right and Bottom are cleared so that only Left and Top position the rectangle.
	Canvas.SetRight(_dropRectangle, double.NaN);
	Canvas.SetTop(_dropRectangle, rectangleTop);
	Canvas.SetBottom(_dropRectangle, double.NaN);
	}

void PART_DesignComplement_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
	// A press arriving while one is still tracked is treated as stray: tracking is reset and this
	// press is ignored.
	if (JoFeature.DragMovePatch.IsEnabled && _isPressTracked)
		{//	Stray event
		_isPressTracked = _isDragStarted = false;
		return;
		}

	if (!GridBarControl.IsDesignMode)
		return;

	_origCursorLocation = e.GetPosition(this);
	_isPressTracked = true;
	_isDragStarted = false;
	}

void PART_DesignComplement_OnPreviewMouseMove(object sender, MouseEventArgs e)
	{
	if (!_isPressTracked)
		return;

	if (_isDragStarted)
		return;

	if (!GridBarControl.IsDesignMode)
		return;

	if (e.LeftButton != MouseButtonState.Pressed)
		return;

	if (sender is not FrameworkElement fe)
		return;
	if (fe.DataContext is not IGridBarItem item)
		return;

	var cursorLocation = e.GetPosition(this);
	var dx = cursorLocation.X - _origCursorLocation.X;
	var dy = cursorLocation.Y - _origCursorLocation.Y;
	// The threshold is per axis: dx 5 starts a drag, while dx 3 with dy 3 does not.
	_isDragStarted = Math.Abs(dx) > 4 || Math.Abs(dy) > 4;
	if (!_isDragStarted)
		return;

	e.Handled = true;	//	*** Required to prevent dead dragging
	_dragEscapePressed = false;
	var data = AppDataFormats.CreateDataObject4BarItem(item);
	JoLog.Write(LogEventLevel.Information, 11, 10, () => $"DoDragDrop BEFORE source={e.Source} orig_source={e.OriginalSource} sender={sender}", null, false);
	// DoDragDrop blocks until the drag ends and returns the effect set by the target's Drop
	// handler, which may be this same view.
	var effects = DragDrop.DoDragDrop(this, data, DragDropEffects.Copy | DragDropEffects.Move);
	JoLog.Write(LogEventLevel.Information, 11, 10, () => $"DoDragDrop AFTER {effects}", null, false);
	// No effect without Escape means the item was released where nothing took it, so it is removed
	// after confirmation; Escape cancels without removal.
	if (effects == DragDropEffects.None && !_dragEscapePressed)
		_viewModel.RemoveItemWithConfirm(item);
	_isPressTracked = _isDragStarted = false;
	}

protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
	{
	// Records Escape so that the code after DoDragDrop can tell a cancel from a failed drop.
	if (e.EscapePressed)
		{
		JoLog.Write(LogEventLevel.Information, 11, 10, () => "Got EscapePressed", null, false);
		_dragEscapePressed = true;
		}
	base.OnQueryContinueDrag(e);
	}

//	+++ Context menu handlers
void MainContextMenu_OnOpening(object sender, Telerik.Windows.RadRoutedEventArgs e)
	{
	// Opening the menu over an empty area gives a null item and document, so the context then
	// describes the bar alone.
	var item = MainContextMenu.GetClickedElement<GridBarControlItem>()?.DataContext as IGridBarItem;
	var document = item?.Document;
	var context = new CollectorContext(_viewModel, item, document);
	_infr.CollectContextMenu(context);

	if (DebugUtils.IsDordevanDebug)
		{
		context.ContainerItems.Add(new CommandItem
			{
			DisplayName = "Toggle: Grid Lines", Glyph = '\xE637',
			Command = new RelayCommand(p =>
				{
				_grid.ShowGridLines = !_grid.ShowGridLines;
				})
			});
		}

	var result = context.GetAllItems();
	// With nothing to show, marking the event handled stops the menu from opening.
	if (result == null || result.Count == 0)
		{
		e.Handled = true;
		return;
		}
	MainContextMenu.ItemsSource = result;
	}

void RootGrid_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
	{
	// nop
	}
}//	eow
}
