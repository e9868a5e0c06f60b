/*
 * Hosts the canvas workspace UI. Once the model is loaded, it finds the drop-preview parts in the
 * items control template. It then handles dragging widgets onto the canvas, cloning them when
 * needed and adding the result as an overlay at the cursor. Drag events are either forwarded whole
 * to a receiver found on the workspace's Bed or handled here, with the drop fields carrying state
 * from DragEnter through DragOver to Drop or DragLeave. It also swaps a context resource
 * dictionary, builds modal dialog overlays on the root grid, and fills the context menu from
 * collected items, optionally timing each stage.
 */
#nullable enable
#pragma warning disable SA1101

using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows;
using Telerik.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.UiBlocks.Shell.Resources;
using Serilog.Events;

namespace AppBaseNs.ShellServices;

/// <summary>Представление холста рабочего пространства.</summary>
public partial class CanvasWsView : UserControl, ICanvasWorkspaceView
{
    private readonly IInfrastructure _infr;
    private ICanvasWorkspace? _viewModel;
    /// <summary>
    /// This field and the three drop part fields are filled only in OnModelLoaded, so the drag
    /// handlers depend on that call having run first.
    /// </summary>
    private CanvasPanel _canvasPanelInTemplate = null!;
    /// <summary>
    /// Holder merged once into Resources; only its own merged dictionaries are swapped afterwards,
    /// so other entries in Resources stay in place.
    /// </summary>
    private ResourceDictionary? _contextDictionaryParent;
    private Canvas _dropCanvas = null!;
    private Rectangle _dropRectangle = null!;
    private Ellipse _dropPointer = null!;
    /// <summary>
    /// True only after DragEnter accepted an overlay-capable widget; DragOver and Drop show nothing
    /// without it.
    /// </summary>
    private bool _dropVictimGot;
    /// <summary>
    /// When set, every drag event up to Drop or DragLeave is passed to this receiver instead of
    /// being handled here.
    /// </summary>
    private IWidgetsReceiver? _dropRedirector;
    private IOverlayDocument? _dropWidget;
    /// <summary>
    /// False for bar items and for widgets without the independent flag, which makes Drop place a
    /// clone instead of the dragged document itself.
    /// </summary>
    private bool _dropWidgetIsIndependent;
    /// <summary>
    /// Row and column spans are clamped to at least 1 in DragEnter and size the preview rectangle.
    /// </summary>
    private int _dropRowSpan;
    private int _dropColSpan;
    /// <summary>
    /// Non-null only while a context menu opening is being timed.
    /// </summary>
    private Stopwatch? _watch;

    /// <summary>IRuntimeId.</summary>
    public int RuntimeId { get; } = GlobalUtil.NextRuntimeId();

    /// <summary>Конструктор.</summary>
    public CanvasWsView()
    {
        InitializeComponent();
        _infr = IoC.Get<IInfrastructureInternal>(null);
    }

    /// <inheritdoc/>
    bool ICanvasWorkspaceView.IsLoaded => IsLoaded;

    /// <inheritdoc/>
    void ICanvasWorkspaceView.OnModelLoaded(ICanvasWorkspace viewModel)
    {
        // The instance is taken from DataContext rather than from the parameter, and a
        // non-workspace DataContext throws.
        _viewModel = DataContext as ICanvasWorkspace;
        ArgumentNullException.ThrowIfNull(_viewModel, "ICanvasWorkspace");

        // Скрытый родитель cтен и сpец.средств.
        object anyParam = CanvasItemsControl.Template.FindName("PART_ItemsHost", CanvasItemsControl);
        ArgumentNullException.ThrowIfNull(anyParam, "PART_ItemsHost");
        _canvasPanelInTemplate = (CanvasPanel)anyParam;

        // Холст отображения DROP.
        anyParam = CanvasItemsControl.Template.FindName("PART_DropCanvas", CanvasItemsControl);
        ArgumentNullException.ThrowIfNull(anyParam, "PART_DropCanvas");
        _dropCanvas = (Canvas)anyParam;

        // Rectangle отображения DROP.
        anyParam = CanvasItemsControl.Template.FindName("PART_DropRectangle", CanvasItemsControl);
        ArgumentNullException.ThrowIfNull(anyParam, "PART_DropRectangle");
        _dropRectangle = (Rectangle)anyParam;

        // Ellipse указатель отображения DROP.
        anyParam = CanvasItemsControl.Template.FindName("PART_DropPointer", CanvasItemsControl);
        ArgumentNullException.ThrowIfNull(anyParam, "PART_DropPointer");
        _dropPointer = (Ellipse)anyParam;
    }

    /// <inheritdoc/>
    public void ReplaceContextResources(ResourceDictionary? dict)
    {
        if (_contextDictionaryParent == null)
        {
            if (dict == null)
                return;
            // Created lazily, so a null dictionary on the first call adds nothing to Resources.
            _contextDictionaryParent = [];
            Resources.MergedDictionaries.Add(_contextDictionaryParent);
        }

        // BeginInit and EndInit wrap the clear and add so the swap is applied as one change.
        Resources.BeginInit();
        _contextDictionaryParent.MergedDictionaries.Clear();
        if (dict != null)
            _contextDictionaryParent.MergedDictionaries.Add(dict);
        Resources.EndInit();
    }

    /// <summary>
    /// The outer grid's DataContext is the proxy itself, which is what OnModalDialogRemoved matches
    /// on to find and remove this overlay.
    /// </summary>
    private void OnModalDialogAdded(IDialogProxyInternal dialogProxy)
    {
        // A half-transparent black layer stretched over the root grid, with the dialog border
        // inset 30 units inside it.
        var outer = new Grid
        {
            DataContext = dialogProxy,
            Background = new SolidColorBrush(Colors.Black) { Opacity = 0.5 },
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
        };
        var inner = new Border
        {
            DataContext = dialogProxy.Document,
            Margin = new Thickness(30),
            Visibility = Visibility.Visible,
            BorderThickness = new Thickness(1),
            BorderBrush = Brushes.Black,
            Background = Brushes.White,
        };
        // Alignment is bound to the document, the border's DataContext, so the document controls
        // where the dialog sits in the overlay.
        inner.SetBinding(HorizontalAlignmentProperty, new Binding(nameof(dialogProxy.Document.HorizontalAlignment)));
        inner.SetBinding(VerticalAlignmentProperty, new Binding(nameof(dialogProxy.Document.VerticalAlignment)));
        inner.Child = CreateModalContent(dialogProxy);
        outer.Children.Add(inner);
        RootGrid.Children.Add(outer);
    }

    private UIElement CreateModalContent(IDialogProxyInternal dialogProxy)
    {
        var outer = new Grid();
        // The close button's style comes from the shell's shared dictionary.
        outer.Resources.MergedDictionaries.Add(SharedResources.Dictionary);
        outer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, });
        outer.RowDefinitions.Add(new RowDefinition());

        var button = new RadButton
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Height = 16,
            Width = 16,
        };
        // A resource reference rather than a direct Style lets the style resolve from the merged
        // shared dictionary above.
        button.SetResourceReference(StyleProperty, SharedResources.SystemCloseButtonStyleKey);
        button.Click += (s, e) =>
        {
            // The close is flagged as coming from system UI and passes false as the dialog result.
            dialogProxy.Close(false, calledBySystemUi: true);
        };

        var label = new Label
        {
            FontSize = MaterialPalette.Palette.FontSizeL,
            Margin = new(0, 0, 0, 10),
        };
        // A fixed caption takes priority; otherwise the label follows FullDisplayName through a
        // binding on the document, which is the inherited DataContext.
        if (dialogProxy.Caption != null)
            label.Content = dialogProxy.Caption;
        else
            label.SetBinding(ContentProperty, new Binding(nameof(dialogProxy.Document.FullDisplayName)));

        var contentControl = new ContentControl();
        // Context is chosen as MemContext or the document's ViewContext, and the chosen one is
        // passed to View.SetContext.
        object? context = dialogProxy.MemContext ?? dialogProxy.Document.ViewContext;
        if (context != null)
            View.SetContext(contentControl, context);
        // Caliburn resolves and shows the document's view inside this control, using the context
        // set above when there is one.
        View.SetModel(contentControl, dialogProxy.Document);
        outer.Children.Add(label);
        Grid.SetRow(contentControl, 1);
        outer.Children.Add(contentControl);
        // Added last, in row 0 with right and top alignment, so the close button draws over the
        // caption corner.
        outer.Children.Add(button);
        return outer;
    }

    private void OnModalDialogRemoved(IDialogProxyInternal dialogProxy)
    {
        foreach (var child in RootGrid.Children)
        {
            // Only the first match is removed, and the break also ends the loop right after the
            // collection is changed.
            if ((child is FrameworkElement fe) && (fe.DataContext == dialogProxy))
            {
                RootGrid.Children.Remove(fe);
                break;
            }
        }
    }

    /// <inheritdoc/>
    public void OnFocusedOverlayChanged(IOverlayDocument? newValue)
    {
    }

    /// <inheritdoc/>
    public void EnsureOverlayVisible(IOverlayDocument item)
    {
    }

    private void OnCloseOverlayCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    private void OnCloseOverlayExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        object? obj = e.Parameter;
        (obj as IOverlayDocument)?.TryClose();
    }

    private void OnExitDesignCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    private void OnExitDesignExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        CanvasItemsControl.IsDesignMode = false;
    }

    private void OnContextMenuOpened(object sender, RoutedEventArgs e)
    {
    }

    private void OnMenuItemClick(object sender, RoutedEventArgs e)
    {
    }

    private void MenuItemToggleWorkspace_OnClick(object sender, RoutedEventArgs e)
    {
        // The shell toggles whatever holder the workspace reports for itself.
        _infr.Shell.ToggleWorkspaceHolder(_viewModel!.TryGetWorkspaceHolder());
    }

    private void MenuItemNextResources_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel!.ShiftContextResources(true);
    }

    private void MenuItemRemoveResources_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel!.RemoveContextResources();
    }

    private void Main_OnPreviewDragEnter(object sender, DragEventArgs e)
    {
    }

    private void Main_OnDragEnter(object sender, DragEventArgs e)
    {
        // Data carrying "DraggedItem" is left unhandled here so that other handlers can process
        // it.
        if (e.Data.GetData("DraggedItem") != null)
            return;
        e.Handled = true;
        // None is the default effect, so every early return below refuses the drop.
        e.Effects = DragDropEffects.None;
        _dropVictimGot = false;
        // A Bed that is itself a receiver wins; otherwise a Bed exposing a widgets screen supplies
        // it.
        _dropRedirector = _viewModel!.Bed switch
        {
            IWidgetsReceiver widgetReceiver => widgetReceiver,
            IHaveWidgetsScreen haveWidgetsScreen => haveWidgetsScreen.WidgetsScreen,
            _ => null
        };
        if (_dropRedirector != null)
        {
            _dropRedirector.OnDragEnter(sender, e);
            return;
        }

        // A locked holder refuses the drag with None and no preview.
        if (_viewModel!.TryGetWorkspaceHolder().IsContentLocked)
            return;

        _dropWidget = null;
        if (e.Data.GetDataPresent(AppDataFormats.BarItem))
        {
            IGridBarItem? item = (IGridBarItem?)e.Data.GetData(AppDataFormats.BarItem);
            if (item == null)
                return;
            _dropWidget = item.Document as IOverlayDocument;
            _dropWidgetIsIndependent = false;
        }
        else if (e.Data.GetDataPresent(AppDataFormats.Widget))
        {
            _dropWidget = e.Data.GetData(AppDataFormats.Widget) as IOverlayDocument;
            // A widget dragged with the independent-instance flag is placed as is; without the
            // flag it is cloned on drop.
            _dropWidgetIsIndependent = e.Data.GetDataPresent(AppDataFormats.IndependentInstanceFlag);
        }

        if (_dropWidget == null)
            return;

        if (!_dropWidget.PotentialDocumentRoles.HasFlag(DocumentRoles.Overlay))
            return;

        // Example: RowSpan 0 and ColSpan 3 give a preview one cell high and three cells wide.
        _dropRowSpan = Math.Max(1, _dropWidget.RowSpan);
        _dropColSpan = Math.Max(1, _dropWidget.ColSpan);
        _dropRectangle.Width = _dropColSpan * CoreVars.BarCellLength;
        _dropRectangle.Height = _dropRowSpan * CoreVars.BarCellLength;

        _dropVictimGot = true;
        e.Effects = DragDropEffects.Move;

        RedrawDropPresentation(e);
        _dropCanvas.Visibility = Visibility.Visible;
    }

    private void Main_OnDragLeave(object sender, DragEventArgs e)
    {
        if (_dropRedirector != null)
        {
            _dropRedirector.OnDragLeave(sender, e);
            // Cleared so the next DragEnter picks the target again.
            _dropRedirector = null;
            return;
        }

        // Dropping the widget here means a Drop without a new DragEnter does nothing, even though
        // the accepted flag stays set.
        _dropWidget = null;
        _dropCanvas.Visibility = Visibility.Hidden;
    }

    private void Main_OnDragOver(object sender, DragEventArgs e)
    {
        if (e.Data.GetData("DraggedItem") != null)
            return;

        e.Handled = true;
        e.Effects = DragDropEffects.None;

        if (_dropRedirector != null)
        {
            _dropRedirector.OnDragOver(sender, e);
            return;
        }

        if (!_dropVictimGot)
            return;
        e.Effects = DragDropEffects.Move;
        RedrawDropPresentation(e);
    }

    /// <summary>
    /// Places the preview so it grows from the cursor toward the canvas centre, with the pointer
    /// centred on the cursor. A cursor in the left half anchors by Left, the right half by Right,
    /// and likewise Top or Bottom for the vertical halves. The unused side is set to NaN so Canvas
    /// uses the other edge. For example, on an 800x600 canvas with the cursor at (600,100) and a
    /// 10-wide pointer, "diameter" is 5, the rectangle gets Right 200 and Top 100, and the pointer
    /// gets Right 195 and Top 95.
    /// </summary>
    private void RedrawDropPresentation(DragEventArgs e)
    {
        Point p = e.GetPosition(_dropCanvas);
        double diameter = 0.5 * _dropPointer.Width;

        // X
        if (p.X <= 0.5 * _dropCanvas.ActualWidth)
        {
            Canvas.SetLeft(_dropRectangle, p.X);
            Canvas.SetRight(_dropRectangle, Double.NaN);
            if (p.Y <= 0.5 * _dropCanvas.ActualHeight)
            {
                Canvas.SetTop(_dropRectangle, p.Y);
                Canvas.SetBottom(_dropRectangle, Double.NaN);
                Canvas.SetLeft(_dropPointer, p.X - diameter);
                Canvas.SetRight(_dropPointer, Double.NaN);
                Canvas.SetTop(_dropPointer, p.Y - diameter);
                Canvas.SetBottom(_dropPointer, Double.NaN);
            }
            else
            {
                double bottom = _dropCanvas.ActualHeight - p.Y;
                Canvas.SetTop(_dropRectangle, Double.NaN);
                Canvas.SetBottom(_dropRectangle, bottom);
                Canvas.SetLeft(_dropPointer, p.X - diameter);
                Canvas.SetRight(_dropPointer, Double.NaN);
                Canvas.SetTop(_dropPointer, Double.NaN);
                Canvas.SetBottom(_dropPointer, bottom - diameter);
            }
        }
        else
        {
            double right = _dropCanvas.ActualWidth - p.X;
            Canvas.SetLeft(_dropRectangle, Double.NaN);
            Canvas.SetRight(_dropRectangle, right);
            if (p.Y <= 0.5 * _dropCanvas.ActualHeight)
            {
                Canvas.SetTop(_dropRectangle, p.Y);
                Canvas.SetBottom(_dropRectangle, Double.NaN);
                Canvas.SetLeft(_dropPointer, Double.NaN);
                Canvas.SetRight(_dropPointer, right - diameter);
                Canvas.SetTop(_dropPointer, p.Y - diameter);
                Canvas.SetBottom(_dropPointer, Double.NaN);
            }
            else
            {
                double bottom = _dropCanvas.ActualHeight - p.Y;
                Canvas.SetTop(_dropRectangle, Double.NaN);
                Canvas.SetBottom(_dropRectangle, bottom);
                Canvas.SetLeft(_dropPointer, Double.NaN);
                Canvas.SetRight(_dropPointer, right - diameter);
                Canvas.SetTop(_dropPointer, Double.NaN);
                Canvas.SetBottom(_dropPointer, bottom - diameter);
            }
        }
    }

    private void Main_OnDrop(object sender, DragEventArgs e)
    {
        e.Handled = true;
        e.Effects = DragDropEffects.None;

        if (_dropRedirector != null)
        {
            _dropRedirector.OnDrop(sender, e);
            _dropRedirector = null;
            return;
        }

        // The preview is hidden before the checks, so a refused drop also clears it.
        _dropCanvas.Visibility = Visibility.Hidden;
        if (!_dropVictimGot)
            return;

        if (_dropWidget == null)
            return;

        IOverlayDocument document = _dropWidget;
        _dropWidget = null;
        if (!_dropWidgetIsIndependent)
        {
            // A failed clone cancels the drop with effect None.
            var clone = _infr.Clone(document) as IOverlayDocument;
            if (clone == null)
                return;
            document = clone;
        }

        double diameter = 0.5 * _dropPointer.Width;
        // Adding "diameter" back to the pointer offsets recovers the cursor position on the
        // anchored sides. The other two stay NaN, since NaN plus a number is NaN. In the 800x600
        // example, Right becomes 200, Top becomes 100, and Left and Bottom remain NaN.
        document.CanvasLeft = Canvas.GetLeft(_dropPointer) + diameter;
        document.CanvasRight = Canvas.GetRight(_dropPointer) + diameter;
        document.CanvasTop = Canvas.GetTop(_dropPointer) + diameter;
        document.CanvasBottom = Canvas.GetBottom(_dropPointer) + diameter;

        var ws = _viewModel!;
        _infr.Shell.AddOverlay(ws, document, WidgetLinkType.ToScreenPointForAllDocuments);

        // Design mode is turned on and the new overlay is selected, ready for adjustment.
        ws.IsDesignMode = true;
        document.IsSelected = true;

        // Move is reported only after the overlay was added.
        e.Effects = DragDropEffects.Move;
    }

    /// <summary>
    /// Ends a timing started in the opening handler; it does nothing when no timing is running.
    /// </summary>
    private void StopWatch()
    {
        if (_watch == null)
            return;
        _infr.StopWatch();
        _watch = null;
    }

    private void MainContextMenu_OnOpening(object sender, RadRoutedEventArgs e)
    {
        // Returning before the watch starts means this path needs no StopWatch.
        if (_viewModel!.ModalScreen.Visible)
        {
            e.Handled = true; // block menu if modal dialog present
            return;
        }

        if (JoFeature.ShowMenuTiming.IsEnabled)
            _watch = _infr.StartWatch();

        IWidget? widget = null;
        IWidgetProxy? widgetProxy = null;
        // A click on a canvas item supplies either a widget directly or a widget proxy whose
        // Document is the widget; elsewhere both stay null.
        CanvasItem? item = MainContextMenu.GetClickedElement<CanvasItem>();
        if (item != null)
        {
            widget = item.DataContext as IWidget;
            if (widget == null)
            {
                widgetProxy = item.DataContext as IWidgetProxy;
                widget = widgetProxy?.Document;
            }
        }

        if (_watch != null)
            JoLog.Write(LogEventLevel.Information, 10, 20, () => $"{_watch!.ElapsedMilliseconds} ms, Menu - 1", null, false);

        var revalContext = new CollectorContext(_viewModel!.TryGetWorkspaceHolder(), widgetProxy, widget, e.OriginalSource, MainContextMenu.MousePosition);
        _infr.CollectContextMenu(revalContext);

        if (_watch != null)
            JoLog.Write(LogEventLevel.Information, 10, 20, () => $"{_watch!.ElapsedMilliseconds} ms, Menu - Collect done", null, false);

        var allItems = revalContext.GetAllItems();
        if ((allItems == null) || (allItems.Count == 0))
        {
            // The watch is stopped here because the menu is blocked and this timing run would
            // otherwise stay open.
            StopWatch();
            e.Handled = true; // no item case
            return;
        }

        MainContextMenu.ItemsSource = allItems;
        if (_watch != null)
            JoLog.Write(LogEventLevel.Information, 10, 20, () => $"{_watch!.ElapsedMilliseconds} ms, Menu - ItemsSource set", null, false);
    }

    private void MainContextMenu_OnOpened(object sender, RoutedEventArgs e)
    {
        // The last timing stage ends once the menu is shown.
        if (_watch != null)
            JoLog.Write(LogEventLevel.Information, 10, 20, () => $"{_watch!.ElapsedMilliseconds} ms, Menu - Opened", null, false);
        StopWatch();
    }

    private void MainContextMenu_OnClosed(object sender, RoutedEventArgs e)
    {
    }

    private void MainContextMenu_OnItemClick(object sender, RadRoutedEventArgs e)
    {
    }
}
