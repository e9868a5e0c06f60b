/*
 * Process-wide settings and constants held in static members: mutable flags and sizes, fixed tool
 * paths, and default window and grid sizes. Static readonly values are computed once when the
 * class is first used, in the order written.
 */
using AppBaseNs.Windows;
using System.Windows;

namespace AppBaseNs.Interfaces
{
    public static class CoreVars
    {
        public static IImageReferences ImageReferences { get; set; }
        public static bool Flag01;
        public const string MainDocTag = "Главная схема";
        internal static bool IsOfflineOverlayDisabled { get; set; }
        internal static int CimImplementationVersion { get; set; }
        public static readonly string CurrentMigrationsVersion = "1.75";
        public static readonly string ReportEditorPath = "Tools/Reports/ReportDesigner/Telerik.ReportDesigner.x86.exe";
        public static readonly string SvgEditorPath = "Tools/Svg/Inkscape/bin/inkscape.exe";
        public static readonly string SwitchFormEditorPath = "notepad.exe";
        public static readonly string WebDashboardEditorPath = "notepad.exe";
        /// <summary>
        /// BarCellGridLength below copies this value once at type initialization, so later changes
        /// here do not reach it.
        /// </summary>
        public static double BarCellLength = 40; // ширина ячейки в боковых панелях
        public static double TilePlaceHolderSide = 70; // Специально для плиток

        #region WINDOWS DIALOGS - LET THE DEFAULT WIDTH AND HEIGHT
        public static readonly GridLength BarCellGridLength = new GridLength(BarCellLength, GridUnitType.Pixel);
        public static readonly GridLength PropertyGridLabelColumnWidth = new GridLength(300, GridUnitType.Pixel);
        public static readonly double WidgetConfigWindowWidth = 600;
        public static readonly double WidgetConfigWindowHeight = 400;
        public static readonly double UserSettingsWindowWidth = 850;
        /// <summary>
        /// A height above 800 from WindowUtil.GetPrimaryScreenRect gives 800, otherwise 600, e.g.
        /// 1080 gives 800 and 768 gives 600; computed once, so a later screen change is not picked
        /// up.
        /// </summary>
        public static readonly double UserSettingsWindowHeight = WindowUtil.GetPrimaryScreenRect().Height > 800 ? 800 : 600;
        public static readonly double AppSettingsWindowWidth = 850;
        public static readonly double AppSettingsWindowHeight = WindowUtil.GetPrimaryScreenRect().Height > 800 ? 800 : 600;
        public static readonly double OverviewDefaultWidth = 850;
        public static readonly double OverviewDefaultHeight = 600;
        #endregion

        public static bool IsBindingSmart = true;
        public static bool UseEventMonitorForSound = false;
        internal static bool IsSqlTopologyDesigner = false;
        internal static bool IsPopupClosingService = false;
    }
}
