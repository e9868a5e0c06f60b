/*
 * Exposes the extra window the shell drives: its placement, size limits, state, header and icon,
 * calls to show, close and bring it forward, and an Activated event.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.Interfaces
{
    /// <summary>An extra window of the shell holding a workspace (UiBlocks/ExtraWindows).</summary>
    public interface IExtraWindow
    {
        Control Control { get; }
        event EventHandler Activated;
        WindowStartupLocation WindowStartupLocation { get; }
        WindowState WindowState { get; set; }
        double Top { get; set; }
        double Left { get; set; }
        double Width { get; set; }
        double MinWidth { get; set; }
        double MaxWidth { get; set; }
        double Height { get; set; }
        double MinHeight { get; set; }
        double MaxHeight { get; set; }
        object Header { get; set; }
        object Icon { get; set; }

        void Show();
        void Close();
        void BringToFront();
        void SetShowInTaskbar(bool value);
        /// <summary>
        /// Returns the window's bounds as one Rect, for callers that need Top, Left, Width and
        /// Height together.
        /// </summary>
        Rect GetWindowRectangle();
    }
}
