/*
 * A WPF view that hosts three drawing canvases (main, control and navigator), a search box and a
 * date-time picker, and lets its caller drive them through a set of public methods. The caller can
 * set pixel scaling, request a redraw, read the drawing area size, focus the search box and attach
 * touch handlers. The control canvas carries the shared tooltip and cursor state: OpenToolTip sets
 * both and CloseToolTip clears both.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Input.Touch;
using TouchEventArgs = Telerik.Windows.Input.Touch.TouchEventArgs;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimScheme;

/// <summary>
/// Interaction logic for CimSchemeDocumentView.xaml
/// </summary>
public partial class CimSchemeDocumentView : UserControl, ISchemeDocumentView, ISchemeSvgDocumentView {
    public CimSchemeDocumentView() {
        InitializeComponent();

        // The picker gets its own culture object, so changing its date and time patterns touches
        // nothing else. It shows day.month.year with dots and a 24-hour time.
        RetroDateTimePicker.Culture = new CultureInfo("ru-RU");
        RetroDateTimePicker.Culture.DateTimeFormat.ShortDatePattern = "dd.MM.yyyy";
        RetroDateTimePicker.Culture.DateTimeFormat.ShortTimePattern = "HH:mm:ss";
    }

    public void SetIgnorePixelScaling(bool ignorePixelScaling) {
        CanvasMain.IgnorePixelScaling = ignorePixelScaling;
        CanvasControl.IgnorePixelScaling = ignorePixelScaling;
        CanvasNavigator.IgnorePixelScaling = ignorePixelScaling;
    }

    public void InvalidateUserControl() {
        UpdateLayout();
    }

    /// <summary>
    /// All three canvases are redrawn together so they stay in step.
    /// </summary>
    public void InvalidateCanvas() {
        CanvasMain.InvalidateVisual();
        CanvasControl.InvalidateVisual();
        CanvasNavigator.InvalidateVisual();
    }

    /// <summary>
    /// Size is read from MainGrid rather than from a canvas.
    /// </summary>
    public float GetCanvasWidth() {
        return (float)MainGrid.ActualWidth;
    }

    public float GetCanvasHeight() {
        return (float)MainGrid.ActualHeight;
    }

    public void OpenToolTip(bool isClickable) {
        var currentSchemeBaseItemContextMenu = RadContextMenu.GetContextMenu(CanvasControl);
        if (currentSchemeBaseItemContextMenu.IsOpen) {
            //do not show tooltip when context menu is opened
            return;
        }

        // The previous tooltip is closed before it is replaced, so it cannot stay open.
        if (CanvasControl.ToolTip is ToolTip currentToolTip) {
            currentToolTip.IsOpen = false;
        }

        // A new tooltip is built on each call and shares the view's DataContext.
        CanvasControl.ToolTip = new ToolTip {
            Content = new CimSchemeDocumentViewToolTip {
                DataContext = DataContext
            },
            IsOpen = true
        };

        // Without a clickable item the cursor is left as it is.
        if (isClickable) {
            CanvasControl.Cursor = Cursors.Hand;
        }
    }

    public void CloseToolTip() {
        if (CanvasControl.ToolTip is ToolTip currentToolTip) {
            currentToolTip.IsOpen = false;
        }

        CanvasControl.ToolTip = null;
        CanvasControl.Cursor = null;
    }

    public void FocusOnSearchText() {
        SearchText.Focus();
        // The caret goes to the end so typing appends to the existing text.
        SearchText.CaretIndex = SearchText.Text.Length;
    }

    public void RegisterTouchEventHandlers(
        Action<object, PinchEventArgs> pinchStartedHandler,
        Action<object, PinchEventArgs> pinchFinishedHandler,
        Action<object, TouchEventArgs> tapAndHoldHandler
    ) {
        // Each call adds one more set of handlers to CanvasControl.
        TouchManager.AddPinchStartedEventHandler(CanvasControl, pinchStartedHandler.Invoke);
        TouchManager.AddPinchFinishedEventHandler(CanvasControl, pinchFinishedHandler.Invoke);
        TouchManager.AddTapAndHoldEventHandler(CanvasControl, tapAndHoldHandler.Invoke);
    }

    private void OnContextMenuOpening(object sender, RadRoutedEventArgs e) {
        // Marking the event handled stops an empty context menu from opening.
        if (RadContextMenu.GetContextMenu(CanvasControl).Items.IsEmpty) {
            e.Handled = true;
        }
    }
}
