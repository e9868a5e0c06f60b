/*
 * Declares two contracts. The first is an overlay widget placed on a canvas, with size, spans,
 * border, alignment, link type, selection, visibility and existence state, XML serialization and
 * closing. The second overrides a shell plus button state and carries a change event collection.
 */
using System.Windows.Input;
using Caliburn.Micro;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    public interface IOverlayDocument : IWidget
    {
        ICommand UiCloseCommand { get; }
        WidgetLinkType LinkType { get; set; }
        /// <summary>
        /// Kept next to LinkType so that a second link type value can be held alongside the current
        /// one.
        /// </summary>
        WidgetLinkType SavedLinkType { get; set; }
        void MarkAsExists();
        bool IsExists { get; }
        bool IsModified { get; set; }
        bool IsSelected { get; set; }
        bool Visible { get; set; }
        int RowSpan { get; }
        int ColSpan { get; }
        double BorderThickness { get; set; }
        System.Windows.Size Size { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        double CanvasLeft { get; set; }
        double CanvasRight { get; set; }
        double CanvasTop { get; set; }
        double CanvasBottom { get; set; }
        System.Windows.VerticalAlignment VerticalAlignment { get; set; }
        System.Windows.HorizontalAlignment HorizontalAlignment { get; set; }
        /// <summary>
        /// Position is expressed as a canvas corner plus X and Y offsets from it, and
        /// SetCanvasOffset takes back the same three values.
        /// </summary>
        void GetCanvasOffset(out Corner canvasCorner, out double offsetX, out double offsetY);
        void SetCanvasOffset(Corner canvasCorner, double offsetX, double offsetY);
        /// <summary>
        /// Takes a center point and stores the position as a top-left offset, so a caller placing
        /// by center needs no corner arithmetic.
        /// </summary>
        void SetCanvasOffsetAsTopLeftByCenter(double centerX, double centerY);
        /// <summary>
        /// Takes the canvas width and height so the top-left offset is checked against explicit
        /// canvas dimensions rather than stored ones.
        /// </summary>
        void CoerceCanvasOffsetAsTopLeft(double canvasWidth, double canvasHeight);
        System.Windows.Point GetCanvasPointOfWidgetCenter(double canvasWidth, double canvasHeight);
        /// <summary>
        /// The notify flag lets the caller decide whether a sizing change is signalled.
        /// </summary>
        void SetDefaultSize(bool notify);
        void SetAutoSize(bool notify);
        void Serialize(System.Xml.XmlWriter writer);
        void TryClose(bool? dialogResult = null);
    }

    public interface IOverrideShellPlusButton
    {
        ShellPlusButtonState State { get; set; }
        EventHandlerCollection<ShellPlusButtonState, object> StateChangedEvent { get; }
    }
}
