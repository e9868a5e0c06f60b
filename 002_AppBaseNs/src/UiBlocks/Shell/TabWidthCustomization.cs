using System;

namespace AppBaseNs.UiBlocks.Shell
{
    /// <summary>
    /// How a tab header is narrowed when the tabs share too little space: each tab is capped at its
    /// share (never below the room for a few letters), the icon goes first, then the close button.
    /// </summary>
    public static class TabWidthCustomization
    {
        private const double MinTabWidth = 24.0;
        private const double IconMinWidth = 80.0;
        private const double CloseButtonMinWidth = 50.0;

        public static void GetRestrictions(double idealTabWidth, out double tabMaxWidth, out bool isIcon, out bool isCloseButton)
        {
            tabMaxWidth = Math.Max(idealTabWidth, MinTabWidth);
            isIcon = idealTabWidth >= IconMinWidth;
            isCloseButton = idealTabWidth >= CloseButtonMinWidth;
        }
    }
}
