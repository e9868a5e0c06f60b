/*
 * View services that a scheme document calls on: pixel scaling, redraws, canvas size, tooltips and
 * touch gestures.
 */
using System;
using Telerik.Windows.Input.Touch;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeSvgDocumentView
    {
        void SetIgnorePixelScaling(bool ignorePixelScaling);
        void InvalidateUserControl();
        void InvalidateCanvas();
        float GetCanvasWidth();
        float GetCanvasHeight();
        void OpenToolTip(bool isClickable);
        void CloseToolTip();
        /// <summary>
        /// Takes handlers for pinch start, pinch finish and tap-and-hold, typed by the Telerik
        /// touch event arguments.
        /// </summary>
        void RegisterTouchEventHandlers(
            Action<object, PinchEventArgs> pinchStartedHandler,
            Action<object, PinchEventArgs> pinchFinishedHandler,
            Action<object, TouchEventArgs> tapAndHoldHandler);
    }
}
