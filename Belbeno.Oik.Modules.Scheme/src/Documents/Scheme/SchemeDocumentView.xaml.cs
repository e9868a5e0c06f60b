/*
 * Code-behind for the scheme document view, exposing the operations the view-model needs through
 * the view interface. Its three canvases (main, control, navigator) always get pixel scaling and
 * redraw requests together, while size queries read the enclosing grid. The tooltip on the control
 * canvas is rebuilt on each open and shares the view's DataContext. Touch gestures on the control
 * canvas are forwarded to handlers that the caller supplies.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Input.Touch;
using TouchEventArgs = Telerik.Windows.Input.Touch.TouchEventArgs;
using TouchEventHandler = Telerik.Windows.Input.Touch.TouchEventHandler;

#endregion

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
    public partial class SchemeDocumentView : ISchemeDocumentView
    {
        public SchemeDocumentView()
        {
            InitializeComponent();

            // The date picker uses a fixed Russian culture with day.month.year dates and 24-hour
            // times with seconds, whatever the system culture.
            RetroDateTimePicker.Culture = new System.Globalization.CultureInfo("ru-RU");
            RetroDateTimePicker.Culture.DateTimeFormat.ShortDatePattern = "dd.MM.yyyy";
            RetroDateTimePicker.Culture.DateTimeFormat.ShortTimePattern = "HH:mm:ss";
        }

        public void SetIgnorePixelScaling(bool ignorePixelScaling)
        {
            CanvasMain.IgnorePixelScaling      = ignorePixelScaling;
            CanvasControl.IgnorePixelScaling   = ignorePixelScaling;
            CanvasNavigator.IgnorePixelScaling = ignorePixelScaling;
        }

        public void InvalidateUserControl() => UpdateLayout();

        public void InvalidateCanvas()
        {
            CanvasMain.InvalidateVisual();
            CanvasControl.InvalidateVisual();
            CanvasNavigator.InvalidateVisual();
        }

        /// <summary>
        /// Width and height come from MainGrid rather than from a canvas, cast to float for the
        /// drawing code.
        /// </summary>
        public float GetCanvasWidth() => (float)MainGrid.ActualWidth;

        public float GetCanvasHeight() => (float)MainGrid.ActualHeight;

        /// <summary>
        /// No tooltip opens while the context menu is open. Any previous tooltip is closed before
        /// it is replaced, and the hand cursor is set only for clickable items; CloseToolTip resets
        /// both the tooltip and the cursor.
        /// </summary>
        public void OpenToolTip(bool isClickable)
        {
            if (RadContextMenu.GetContextMenu(CanvasControl).IsOpen)
                return;

            if (CanvasControl.ToolTip is ToolTip toolTip)
                toolTip.IsOpen = false;

            CanvasControl.ToolTip = new ToolTip
            {
                Content = new SchemeDocumentViewToolTip { DataContext = DataContext },
                IsOpen  = true
            };

            if (isClickable)
                CanvasControl.Cursor = Cursors.Hand;
        }

        public void CloseToolTip()
        {
            if (CanvasControl.ToolTip is ToolTip toolTip)
                toolTip.IsOpen = false;

            CanvasControl.ToolTip = null;
            CanvasControl.Cursor  = null;
        }

        /// <summary>
        /// The caret moves to the end so new typing appends to the existing search text.
        /// </summary>
        public void FocusOnSearchText()
        {
            SearchText.Focus();
            SearchText.CaretIndex = SearchText.Text.Length;
        }

        /// <summary>
        /// All three handlers attach to CanvasControl only. The pinch handlers are wrapped in
        /// lambdas, and the tap-and-hold handler is wrapped directly in a TouchEventHandler
        /// delegate.
        /// </summary>
        public void RegisterTouchEventHandlers(
                Action<object, PinchEventArgs> pinchStartedHandler,
                Action<object, PinchEventArgs> pinchFinishedHandler,
                Action<object, TouchEventArgs> tapAndHoldHandler
        )
        {
            TouchManager.AddPinchStartedEventHandler(
                    CanvasControl, (sender, e) => pinchStartedHandler(sender, e)
            );
            TouchManager.AddPinchFinishedEventHandler(
                    CanvasControl, (sender, e) => pinchFinishedHandler(sender, e)
            );
            TouchManager.AddTapAndHoldEventHandler(
                    CanvasControl, new TouchEventHandler(tapAndHoldHandler)
            );
        }

        /// <summary>
        /// Marks the opening as handled when the menu has no items, so an empty menu is not shown.
        /// </summary>
        private void OnContextMenuOpening(object sender, RadRoutedEventArgs e)
        {
            var items = RadContextMenu.GetContextMenu(CanvasControl).Items;
            if (items.IsEmpty)
                e.Handled = true;
        }

        private void SchemeDocumentView_OnSizeChanged(object sender, SizeChangedEventArgs e) { }
    }
}
