/*
 * Builds WPF pack URIs for image files embedded in the Belbeno.Oik.AppBase assembly, at the path
 * Resources/<folder>/<name>.<ext>. All paths are built by GetBuiltinUri. The per-folder helpers
 * fix the folder, and the named properties fix the file name on top of those helpers. Nothing is
 * cached or stored: each property read builds a fresh Uri, and each read of the two array
 * properties builds a fresh array. When no folder or extension is given, they default to Icons and
 * png.
 */
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Native;
using Belbeno.Oik.Utils;
using System;
using System.Collections.Concurrent;
using System.Windows.Controls;

namespace AppBaseNs.Resources
{
    /// <summary>
    /// The class has no fields, so a result depends only on the arguments and the string literals
    /// below.
    /// </summary>
    public static class ImageUri
    {
        public static Uri GetBuiltinUri(string name, string? folder = null, string? ext = null) =>
            new Uri($"pack://application:,,,/Belbeno.Oik.AppBase;component/Resources/{folder ?? "Icons"}/{name}.{ext ?? "png"}");

        /// <summary>
        /// Passing "Icons" here gives the same path as leaving folder null in GetBuiltinUri. A null
        /// ext still falls back to png.
        /// </summary>
        public static Uri GetIconsUri(string name, string? ext = null) =>
            GetBuiltinUri(name, "Icons", ext);

        /// <summary>
        /// Each of these helpers fixes one subfolder and forwards ext unchanged. Flags, Login,
        /// Scheme and Connect map directly to directories under Resources.
        /// </summary>
        public static Uri GetFlagsUri(string name, string? ext = null) =>
            GetBuiltinUri(name, "Flags", ext);

        public static Uri GetLoginUri(string name, string? ext = null) =>
            GetBuiltinUri(name, "Login", ext);

        /// <summary>
        /// Scheme images resolve under Resources/Scheme. The caller supplies the full file name
        /// without its extension.
        /// </summary>
        public static Uri GetSchemeUri(string name, string? ext = null) =>
            GetBuiltinUri(name, "Scheme", ext);

        public static Uri GetConnectUri(string name, string? ext = null) =>
            GetBuiltinUri(name, "Connect", ext);

        /// <summary>
        /// These expression-bodied properties create a new Uri on every read instead of returning a
        /// stored instance. Two reads are therefore different objects, though Uri equality compares
        /// by value and still treats them as equal.
        /// </summary>
        public static Uri Logo48 => GetIconsUri("Logo48");
        public static Uri Logo32 => GetIconsUri("Logo32");
        public static Uri Logout => GetIconsUri("Logout");
        public static Uri SoundOn => GetIconsUri("SoundOn");
        public static Uri SoundOff => GetIconsUri("SoundOff");
        public static Uri MainMenu => GetIconsUri("MainMenu");
        public static Uri TopBarMenu => GetIconsUri("TopBarMenu");

        /// <summary>
        /// The Small suffix is part of the file name, not a size setting. FskActive and
        /// FskActiveSmall are two separate files in Resources/Icons.
        /// </summary>
        public static Uri FskInactive => GetIconsUri("FskInactive");
        public static Uri FskActive => GetIconsUri("FskActive");
        public static Uri FskAlert => GetIconsUri("FskAlert");
        public static Uri FskInactiveSmall => GetIconsUri("FskInactiveSmall");
        public static Uri FskActiveSmall => GetIconsUri("FskActiveSmall");
        public static Uri FskAlertSmall => GetIconsUri("FskAlertSmall");

        public static Uri Tgk2 => GetIconsUri("Tgk2");
        public static Uri Tgk2Alert => GetIconsUri("Tgk2Alert");

        public static Uri Open => GetIconsUri("Open");
        public static Uri Save => GetIconsUri("Save");
        public static Uri Undo => GetIconsUri("Undo");
        public static Uri FullScreen => GetIconsUri("FullScreen");

        /// <summary>
        /// The Widget, HalfWidget, StartPage and Tab groups all live in the Icons folder and differ
        /// only by their name prefix. An icon for another view therefore needs a file under
        /// Resources/Icons named with the matching prefix.
        /// </summary>
        public static Uri WidgetDocumentCatalog => GetIconsUri("WidgetDocumentCatalog");
        public static Uri WidgetAps => GetIconsUri("WidgetAps");
        public static Uri WidgetApsActive => GetIconsUri("WidgetApsActive");
        public static Uri WidgetAlarms => GetIconsUri("WidgetAlarms");
        public static Uri WidgetAlarmsActive => GetIconsUri("WidgetAlarmsActive");
        public static Uri WidgetAlerts => GetIconsUri("WidgetAlerts");
        public static Uri WidgetBookmarks => GetIconsUri("WidgetBookmarks");
        public static Uri WidgetChart => GetIconsUri("WidgetChart");
        public static Uri WidgetOscillogram => GetIconsUri("WidgetOscillogram");
        public static Uri WidgetEventsArchive => GetIconsUri("WidgetEventsArchive");
        public static Uri WidgetMap => GetIconsUri("WidgetMap");
        public static Uri WidgetTmTree => GetIconsUri("WidgetTmTree");
        public static Uri WidgetTmTagLists => GetIconsUri("WidgetTmTagLists");
        public static Uri WidgetTmStatusLookup => GetIconsUri("WidgetTmStatusLookup");
        public static Uri WidgetTmAnalogLookup => GetIconsUri("WidgetTmAnalogLookup");
        public static Uri WidgetPlacards => GetIconsUri("WidgetPlacards");
        public static Uri WidgetSearch => GetIconsUri("WidgetSearch");
        public static Uri WidgetScheme => GetIconsUri("WidgetScheme");
        public static Uri WidgetSvg => GetIconsUri("WidgetSvg");
        public static Uri WidgetReport => GetIconsUri("WidgetReport");
        public static Uri WidgetExcelDashboard => GetIconsUri("WidgetExcelDashboard");
        public static Uri WidgetWebDashboard => GetIconsUri("WidgetWebDashboard");
        public static Uri WidgetPdf => GetIconsUri("WidgetPdf");
        public static Uri WidgetWordDashboard => GetIconsUri("WidgetWordDashboard");

        public static Uri HalfWidgetBookmarks => GetIconsUri("HalfWidgetBookmarks");
        public static Uri HalfWidgetTmTree => GetIconsUri("HalfWidgetTmTree");
        public static Uri HalfWidgetTmTagLists => GetIconsUri("HalfWidgetTmTagLists");
        public static Uri HalfWidgetScheme => GetIconsUri("HalfWidgetScheme");
        public static Uri HalfWidgetSvg => GetIconsUri("HalfWidgetSvg");
        public static Uri HalfWidgetReport => GetIconsUri("HalfWidgetReport");
        public static Uri HalfWidgetExcelDashboard => GetIconsUri("HalfWidgetExcelDashboard");
        public static Uri HalfWidgetWebDashboard => GetIconsUri("HalfWidgetWebDashboard");
        public static Uri HalfWidgetPdf => GetIconsUri("HalfWidgetPdf");
        public static Uri HalfWidgetWordDashboard => GetIconsUri("HalfWidgetWordDashboard");

        public static Uri HalfWidgetGroupGraph => GetIconsUri("HalfWidgetBookmarks");
        public static Uri HalfWidgetDocumentCatalog => GetIconsUri("HalfWidgetDocumentCatalog");

        /// <summary>
        /// The StartPage names resolve the same way as the others. For example, StartPageMapV2
        /// gives .../Resources/Icons/StartPageMapV2.png; the V2 is simply part of the file name.
        /// </summary>
        public static Uri StartPageDocumentCatalog => GetIconsUri("StartPageDocumentCatalog");
        public static Uri StartPageMap => GetIconsUri("StartPageMap");
        public static Uri StartPageMapV2 => GetIconsUri("StartPageMapV2");
        public static Uri StartPageTmTree => GetIconsUri("StartPageTmTree");
        public static Uri StartPageTmTagLists => GetIconsUri("StartPageTmTagLists");
        public static Uri StartPageEventsArchive => GetIconsUri("StartPageEventsArchive");
        public static Uri StartPageEventsMonitor => GetIconsUri("StartPageEventsMonitor");
        public static Uri StartPageSimpleGraph => GetIconsUri("StartPageSimpleGraph");
        public static Uri StartPageOscillogram => GetIconsUri("StartPageOscillogram");
        public static Uri StartPageAlerts => GetIconsUri("StartPageAlerts");
        public static Uri StartPageTmStatusLookup => GetIconsUri("StartPageTmStatusLookup");
        public static Uri StartPageTmAnalogLookup => GetIconsUri("StartPageTmAnalogLookup");
        public static Uri StartPagePlacards => GetIconsUri("StartPagePlacards");
        public static Uri StartPageSearch => GetIconsUri("StartPageSearch");
        public static Uri StartPageWidgets => GetIconsUri("StartPageWidgets");

        /// <summary>
        /// The Tab group mirrors several Widget names with a different prefix. Each resolves to its
        /// own file, such as TabScheme.png versus WidgetScheme.png.
        /// </summary>
        public static Uri TabScheme => GetIconsUri("TabScheme");
        public static Uri TabSvg => GetIconsUri("TabSvg");
        public static Uri TabPdf => GetIconsUri("TabPdf");
        public static Uri TabReport => GetIconsUri("TabReport");
        public static Uri TabExcelDashboard => GetIconsUri("TabExcelDashboard");
        public static Uri TabWebDashboard => GetIconsUri("TabWebDashboard");
        public static Uri TabWordDashboard => GetIconsUri("TabWordDashboard");
        public static Uri TabDocumentCatalog => GetIconsUri("TabDocumentCatalog");

        public static Uri TabAps => GetIconsUri("TabAps");
        public static Uri TabAlarms => GetIconsUri("TabAlarms");
        public static Uri TabAlerts => GetIconsUri("TabAlerts");
        public static Uri TabChart => GetIconsUri("TabChart");
        public static Uri TabOscillogram => GetIconsUri("TabOscillogram");
        public static Uri TabMap => GetIconsUri("TabMap");
        public static Uri TabEventsArchive => GetIconsUri("TabEventsArchive");
        public static Uri TabEventsMonitor => GetIconsUri("TabEventsMonitor");
        public static Uri TabTmTree => GetIconsUri("TabTmTree");
        public static Uri TabTmTagLists => GetIconsUri("TabTmTagLists");
        public static Uri TabTmStatusLookup => GetIconsUri("TabTmStatusLookup");
        public static Uri TabTmAnalogLookup => GetIconsUri("TabTmAnalogLookup");
        public static Uri TabPlacards => GetIconsUri("TabPlacards");
        public static Uri TabSearch => GetIconsUri("TabSearch");

        /// <summary>
        /// The folder name is not repeated in the file name. "TopLogo" resolves to
        /// .../Resources/Login/TopLogo.png.
        /// </summary>
        public static Uri LoginTopLogo => GetLoginUri("TopLogo");
        public static Uri LoginLeftLogo => GetLoginUri("LeftLogo");
        /// <summary>
        /// Passing "jpg" as ext makes this the one property in the class that resolves to a non-png
        /// file: .../Resources/Login/LeftBackground.jpg.
        /// </summary>
        public static Uri LoginLeftBackground => GetLoginUri("LeftBackground", "jpg");

        /// <summary>
        /// Flag images come in pairs, with the second named by appending Off to the first. Both
        /// resolve under Resources/Flags, for example FlagAbnormalOff.png.
        /// </summary>
        public static Uri FlagAbnormal => GetFlagsUri("FlagAbnormal");
        public static Uri FlagAbnormalOff => GetFlagsUri("FlagAbnormalOff");

        /// <summary>
        /// The numbered Analog and Status flags follow the same pattern for numbers one to four.
        /// Each number has its own pair of files rather than a shared image.
        /// </summary>
        public static Uri FlagAnalog1 => GetFlagsUri("FlagAnalog1");
        public static Uri FlagAnalog1Off => GetFlagsUri("FlagAnalog1Off");

        public static Uri FlagAnalog2 => GetFlagsUri("FlagAnalog2");
        public static Uri FlagAnalog2Off => GetFlagsUri("FlagAnalog2Off");

        public static Uri FlagAnalog3 => GetFlagsUri("FlagAnalog3");
        public static Uri FlagAnalog3Off => GetFlagsUri("FlagAnalog3Off");

        public static Uri FlagAnalog4 => GetFlagsUri("FlagAnalog4");
        public static Uri FlagAnalog4Off => GetFlagsUri("FlagAnalog4Off");

        public static Uri FlagIv => GetFlagsUri("FlagIv");
        public static Uri FlagIvOff => GetFlagsUri("FlagIvOff");

        public static Uri FlagManuallyBlocked => GetFlagsUri("FlagManuallyBlocked");
        public static Uri FlagManuallyBlockedOff => GetFlagsUri("FlagManuallyBlockedOff");

        public static Uri FlagManuallySet => GetFlagsUri("FlagManuallySet");
        public static Uri FlagManuallySetOff => GetFlagsUri("FlagManuallySetOff");

        public static Uri FlagNt => GetFlagsUri("FlagNt");
        public static Uri FlagNtOff => GetFlagsUri("FlagNtOff");

        public static Uri FlagRequested => GetFlagsUri("FlagRequested");
        public static Uri FlagRequestedOff => GetFlagsUri("FlagRequestedOff");

        public static Uri FlagResChannel => GetFlagsUri("FlagResChannel");
        public static Uri FlagResChannelOff => GetFlagsUri("FlagResChannelOff");

        public static Uri FlagStatus1 => GetFlagsUri("FlagStatus1");
        public static Uri FlagStatus1Off => GetFlagsUri("FlagStatus1Off");

        public static Uri FlagStatus2 => GetFlagsUri("FlagStatus2");
        public static Uri FlagStatus2Off => GetFlagsUri("FlagStatus2Off");

        public static Uri FlagStatus3 => GetFlagsUri("FlagStatus3");
        public static Uri FlagStatus3Off => GetFlagsUri("FlagStatus3Off");

        public static Uri FlagStatus4 => GetFlagsUri("FlagStatus4");
        public static Uri FlagStatus4Off => GetFlagsUri("FlagStatus4Off");

        /// <summary>
        /// FlagHasTelecontrol is the only flag here without an Off counterpart. It stands alone as
        /// a single file under Resources/Flags.
        /// </summary>
        public static Uri FlagHasTelecontrol => GetFlagsUri("FlagHasTelecontrol");

        /// <summary>
        /// ConnectOff is a single image, while the on and read-only connect states below are arrays
        /// of ten.
        /// </summary>
        public static Uri ConnectOff => GetConnectUri("ConnectOff");
        /// <summary>
        /// Each read allocates a new ten-element array and ten Uri objects. Index 0 holds
        /// ConnectOn1 and index 9 holds ConnectOn10, so a 1-based frame number n maps to index n -
        /// 1. Because the array is new each time, a caller that writes into it changes only its own
        /// copy.
        /// </summary>
        public static Uri[] ConnectOn => new Uri[] {
            GetConnectUri("ConnectOn1"),
            GetConnectUri("ConnectOn2"),
            GetConnectUri("ConnectOn3"),
            GetConnectUri("ConnectOn4"),
            GetConnectUri("ConnectOn5"),
            GetConnectUri("ConnectOn6"),
            GetConnectUri("ConnectOn7"),
            GetConnectUri("ConnectOn8"),
            GetConnectUri("ConnectOn9"),
            GetConnectUri("ConnectOn10") };
        
        /// <summary>
        /// The property is spelled ConnectReadonly, but the file names use ConnectReadOnly. The
        /// string literal, not the property name, decides the path, for example
        /// .../Resources/Connect/ConnectReadOnly1.png. The length and index mapping match
        /// ConnectOn, and each read again allocates a fresh array.
        /// </summary>
        public static Uri[] ConnectReadonly => new Uri[] {
            GetConnectUri("ConnectReadOnly1"),
            GetConnectUri("ConnectReadOnly2"),
            GetConnectUri("ConnectReadOnly3"),
            GetConnectUri("ConnectReadOnly4"),
            GetConnectUri("ConnectReadOnly5"),
            GetConnectUri("ConnectReadOnly6"),
            GetConnectUri("ConnectReadOnly7"),
            GetConnectUri("ConnectReadOnly8"),
            GetConnectUri("ConnectReadOnly9"),
            GetConnectUri("ConnectReadOnly10") };
    }
}
