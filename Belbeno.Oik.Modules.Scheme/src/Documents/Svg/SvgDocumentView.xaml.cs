/*
 * Code-behind for the SVG scheme view that implements ISchemeSvgDocumentView, so callers drive two
 * canvases, the main one and an unacked one, through these methods. Pixel scaling and invalidation
 * are always applied to both canvases together, while size is read from the surrounding grid. The
 * main canvas's tooltip and cursor are set and reset as a pair. Touch gestures are registered on
 * the main canvas, and a context menu with no items is kept from opening.
 */
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Input.Touch;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchEventArgs = Telerik.Windows.Input.Touch.TouchEventArgs;

namespace Belbeno.Oik.Modules.Scheme.Documents.Svg
{
    public partial class SvgDocumentView : UserControl, ISchemeSvgDocumentView
    {
        public SvgDocumentView()
        {
            InitializeComponent();
            // The date picker gets a fixed Russian culture with day.month.year dates and 24-hour
            // times with seconds, whatever the system culture is.
            RetroDateTimePicker.Culture = new CultureInfo("ru-RU");
            RetroDateTimePicker.Culture.DateTimeFormat.ShortDatePattern = "dd.MM.yyyy";
            RetroDateTimePicker.Culture.DateTimeFormat.ShortTimePattern = "HH:mm:ss";
        }

        public void SetIgnorePixelScaling(bool ignorePixelScaling)
        {
            CanvasMain.IgnorePixelScaling = ignorePixelScaling;
            CanvasUnacked.IgnorePixelScaling = ignorePixelScaling;
        }

        public void InvalidateUserControl()
        {
            UpdateLayout();
        }

        public void InvalidateCanvas()
        {
            CanvasMain.InvalidateVisual();
            CanvasUnacked.InvalidateVisual();
        }
        public float GetCanvasWidth()
        {
            return (float)MainGrid.ActualWidth;
        }
        public float GetCanvasHeight()
        {
            return (float)MainGrid.ActualHeight;
        }

        public void OpenToolTip(bool isClickable)
        {
            // No tooltip is shown while the canvas context menu is open; otherwise any existing
            // tooltip is closed and replaced by a fresh one that shares this control's
            // DataContext.
            if (RadContextMenu.GetContextMenu(CanvasMain).IsOpen)
                return;
            if (CanvasMain.ToolTip is ToolTip toolTip)
                toolTip.IsOpen = false;
            CanvasMain.ToolTip = new ToolTip
            {
                Content = new SvgDocumentViewToolTip { DataContext = DataContext },
                IsOpen = true,
            };
            if (isClickable)
                CanvasMain.Cursor = Cursors.Hand;
        }
        public void CloseToolTip()
        {
            if (CanvasMain.ToolTip is ToolTip toolTip)
                toolTip.IsOpen = false;
            CanvasMain.ToolTip = null;
            CanvasMain.Cursor = null;
        }
        
        public void RegisterTouchEventHandlers(System.Action<object, PinchEventArgs> pinchStartedHandler,
            System.Action<object, PinchEventArgs> pinchFinishedHandler, System.Action<object, TouchEventArgs> tapAndHoldHandler)
        {
            // Each delegate is wrapped through Invoke so it fits the handler type TouchManager
            // expects.
            TouchManager.AddPinchStartedEventHandler(CanvasMain, pinchStartedHandler.Invoke);
            TouchManager.AddPinchFinishedEventHandler(CanvasMain, pinchFinishedHandler.Invoke);
            TouchManager.AddTapAndHoldEventHandler(CanvasMain, tapAndHoldHandler.Invoke);
        }

        private void OnContextMenuOpening(object sender, RadRoutedEventArgs e)
        {
            // Marking the opening event handled stops the menu from appearing when it has no
            // items.
            if (RadContextMenu.GetContextMenu(CanvasMain).Items.IsEmpty)
                e.Handled = true;
        }
    }
}
