using System;

namespace AppBaseNs.UiBlocks.Shell
{
    /// <summary>
    /// How narrow the shell's tab headers may get: each tab is capped at the width it can have
    /// (never below MinTabWidth); a narrow tab drops its icon, a narrower one its close button too.
    /// </summary>
    internal static class TabWidthCustomization
    {
        private const double MinTabWidth = 40.0;
        private const double IconMinWidth = 80.0;
        private const double CloseButtonMinWidth = 60.0;

        public static void GetRestrictions(double idealTabWidth, out double tabMaxWidth, out bool isIcon, out bool isCloseButton)
        {
            tabMaxWidth = Math.Max(idealTabWidth, MinTabWidth);
            isIcon = tabMaxWidth >= IconMinWidth;
            isCloseButton = tabMaxWidth >= CloseButtonMinWidth;
        }
    }
}
