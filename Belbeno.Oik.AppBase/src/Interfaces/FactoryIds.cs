/*
 * Holds the fixed ids that name each document and widget factory, as constants of two kinds: uint
 * numbers grouped in ranges by area, and strings. The ranges are only a numbering habit, and
 * nothing in the code checks that a number is unique or falls in its area's range. These are
 * compile-time constants, so an assembly that reads one copies its value when it is built and
 * keeps the old value after a change until it is rebuilt. VarKeys wraps some of these ids in
 * VarKey instances, and the one method here builds a string id for an event monitor at runtime.
 */
namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Ids are either uint or string constants; numbers are grouped by range per area, so a new id
    /// should be unique across the whole class, not just within its group.
    /// </summary>
    public static class FactoryIds
    {
        /// <summary>
        /// The page ids 1 to 4 sit below the first area range, which starts at 100 with Scheme.
        /// </summary>
        public const uint StartPage = 1;
        public const uint Search = 2;
        public const uint EmptyPage = 3;
        public const uint CustomPage = 4;
        
        /// <summary>
        /// About and WhatsNew are literals while the string ids after them use nameof. Both forms
        /// give the constant's own name as its value, but renaming a nameof constant also changes
        /// the id it carries, while a literal keeps its value.
        /// </summary>
        public const string About = "About";
        public const string WhatsNew = "WhatsNew";
        public const string BarsManager = nameof(BarsManager);
        public const string UiProfilesManager = nameof(UiProfilesManager);
        public const string MainMenu = nameof(MainMenu);
        public const string ExtraWindowList = nameof(ExtraWindowList);
        public const string WorkspaceSettings = nameof(WorkspaceSettings);
        public const string WidgetEditor = nameof(WidgetEditor);
        public const string WidgetList4Canvas = nameof(WidgetList4Canvas);
        public const string BookmarkManager = nameof(BookmarkManager);
        public const string BookmarkList = nameof(BookmarkList);
        public const string AppMonitor = nameof(AppMonitor);
        public const string LogMonitor = nameof(LogMonitor);
        public const string QuickTmTagList = nameof(QuickTmTagList);
        public const string ModelTopologyTrace = nameof(ModelTopologyTrace);
        public const string ReferenceData = nameof(ReferenceData);
        public const string GraphicPlanList = nameof(GraphicPlanList);
        
        /// <summary>
        /// Scheme-related documents start at 100.
        /// </summary>
        public const uint Scheme = 100;
        /// <summary>
        /// Scheme numbers leave gaps, such as 103, 104, 107, 109, 110 and 112. A new scheme id can
        /// take one of them if no other constant in the class uses that number.
        /// </summary>
        public const uint SchemeCatalog = 101;
        public const uint SchemeTm = 102;
        public const uint SchemeMenu = 105;
        public const uint SchemePages = 106;
        public const uint SchemeBindingsEditor = 108;
        public const uint Svg = 111;
        public const uint Scheme61850TreeEditor = 113;
        public const uint Scheme61850LnEditor = 114;
        public const uint Placards = 115;
        public const uint SchemeTmTreeBrowser = 118;
        public const uint CimScheme = 119;
        public const uint SchemeScriptEditor = 120;
        public const uint SchemeScriptLog = 121;
        public const uint CimSchemeSearch = 122;
        public const uint SchemeSearch = 125;

        /// <summary>
        /// Event documents are in the 300s, alert widgets at 340 to 345, and the event list widgets
        /// at 350 to 354.
        /// </summary>
        public const uint EventsArchive = 301;
        /// <summary>
        /// The event document numbers run 301 to 304 with no gaps, and Alerts follows at 306.
        /// </summary>
        public const uint EventsArchiveFilter = 302;
        public const uint EventsConfigurator = 303;
        public const uint EventsMonitor = 304;
        
        /// <summary>
        /// Alerts is a document in the 300s, while its widgets start at 340 and use the 6X2, 6X1,
        /// 8X2 and 8X1 sizes also used by the event list widgets.
        /// </summary>
        public const uint Alerts = 306;
        public const uint AlertsBarsWidget = 340;
        public const uint AlertsLatest6X2Widget = 341;
        public const uint AlertsLatest6X1Widget = 342;
        public const uint AlertsLatest8X2Widget = 343;
        public const uint AlertsLatest8X1Widget = 344;
        public const uint AlertsSingleBarWidget = 345;
        /// <summary>
        /// These alarm and abnormal-value widgets sit in the 550s alongside the telemetry widgets,
        /// not with the alerts.
        /// </summary>
        public const uint ApsWidget = 554;
        public const uint AlarmsWidget = 555;
        public const uint AbnormalAnalogsWidget = 556;
        public const uint AbnormalStatusesWidget = 557;

        /// <summary>
        /// These event list widgets are declared after the 550s alarm block but are numbered 350 to
        /// 354. Ranges here must be read by number, not by position in the class.
        /// </summary>
        public const uint EventsBarsWidget = 350;
        public const uint EventsLatest6X2Widget = 351;
        public const uint EventsLatest6X1Widget = 352;
        public const uint EventsLatest8X2Widget = 353;
        public const uint EventsLatest8X1Widget = 354;

        /// <summary>
        /// Chart documents start at 400; chart widgets are in the 450s.
        /// </summary>
        public const uint Chart = 400;
        /// <summary>
        /// The chart range uses 400 to 402, 410 (taken by ExcelDashboard below) and 412 to 413, so
        /// a new chart document must skip 410.
        /// </summary>
        public const uint GraphX = 401;
        public const uint SimpleGraph = 402;
        public const uint Oscillogram = 412;
        public const uint OscillogramCatalog = 413;
        
        /// <summary>
        /// GroupGraph has no Widget suffix but is numbered 453 between the chart widgets.
        /// </summary>
        public const uint Chart2X2Widget = 450;
        public const uint SparklineWidget = 451;
        public const uint MicroSeries2X2Widget = 452;
        public const uint GroupGraph = 453;
        public const uint Chart12X8Widget = 454;

        /// <summary>
        /// Telemetry browsers start at 500, model browsers at 510 and 530, and telemetry widgets at
        /// 550 to 571.
        /// </summary>
        public const uint TmTreeBrowser = 500;
        /// <summary>
        /// Telemetry browser numbers skip 501 and 503, and TmTagListsEditor at 509 is the last
        /// before the model browsers at 510.
        /// </summary>
        public const uint TmTagsCompactSplit = 502;
        public const uint TmStatusLookup = 504;
        public const uint TmAnalogLookup = 505;
        public const uint TmTagListsManager = 506;
        public const uint TmTagLists = 507;
        public const uint TmSideTreeBrowser = 508;
        public const uint TmTagListsEditor = 509;
        
        public const uint CimTreeBrowser = 510;
        public const uint CimSideTreeBrowser = 511;

        /// <summary>
        /// CimBrowser stands alone at 530, apart from the other model browsers at 510 and 511.
        /// </summary>
        public const uint CimBrowser = 530;

        /// <summary>
        /// The text widgets take 550 to 553. Then 554 to 557 go to the alarm widgets declared with
        /// the alerts, so the gauge and indicator widgets continue at 558.
        /// </summary>
        public const uint TmStatusText2X1Widget = 550;
        public const uint TmStatusText2X2Widget = 551;
        public const uint TmAnalogText2X1Widget = 552;
        public const uint TmAnalogText2X2Widget = 553;

        /// <summary>
        /// The compass gauge is 569, and the circle and semicircle gauges are 567 and 568, so
        /// numeric order does not follow declaration order.
        /// </summary>
        public const uint TmAnalogGaugeCircleWidget = 567;
        public const uint TmAnalogGaugeSemicircleWidget = 568;
        /// <summary>
        /// The quadrant gauge is 558, the lowest of the gauge numbers, though it is declared after
        /// 567 and 568.
        /// </summary>
        public const uint TmAnalogGaugeQuadrantWidget = 558;

        public const uint TmAnalogGaugeLinearHor1X1Widget = 559;
        public const uint TmAnalogGaugeLinearVert1X1Widget = 560;
        public const uint TmAnalogGaugeLinearHor2X1Widget = 561;
        public const uint TmAnalogGaugeLinearVert1X2Widget = 562;

        public const uint TmStatusIndicator2X1Widget = 563;
        public const uint TmStatusIndicator1X1Widget = 564;
        public const uint TmTelecontrol1X1Widget = 565;
        public const uint TmTelecontrol2X1Widget = 566;
        public const uint TmAnalogGaugeCompassWidget = 569;

        public const uint TmAnalogText5X3Widget = 570;
        public const uint TmAnalogText7X4Widget = 571;

        /// <summary>
        /// Document viewers are in the 700s except ExcelDashboard, which uses 410 from the chart
        /// range.
        /// </summary>
        public const uint DocumentsManager = 699;
        /// <summary>
        /// DocumentsManager is 699, one below the 700 start of its range.
        /// </summary>
        public const uint DocumentsCatalog = 700;
        public const uint PdfViewer = 701;
        public const uint WebDashboard = 702;
        public const uint DocumentsSideCatalog = 703;
        /// <summary>
        /// 704 is left free in the 700s because ExcelDashboard takes 410 instead.
        /// </summary>
        public const uint ExcelDashboard = 410;
        public const uint Report = 705;
        public const uint WordDashboard = 706;
        public const uint SwitchForm = 707;
        public const uint FrequencyControl = 708;
        /// <summary>
        /// 709 is unused between FrequencyControl at 708 and the script editor at 710.
        /// </summary>
        public const uint ExcelDashboardScriptEditor = 710;
        public const uint ExcelDashboardScriptLog = 711;
        public const uint OperjEditor = 712;
        public const uint Operj = 713;

        /// <summary>
        /// General status and clock widgets start at 1000, open-document buttons at 1100, and map
        /// documents at 1210.
        /// </summary>
        public const uint UserName2X1Widget = 1000;
        /// <summary>
        /// The general widgets run from 1000 to 1031 with no gaps, so the next free number in this
        /// block is 1032.
        /// </summary>
        public const uint DateAndTime2X1Widget = 1001;
        public const uint Date3X1Widget = 1002;
        public const uint Time2X1Widget = 1003;
        public const uint ConnectivityWidget = 1004;
        public const uint LogoutWidget = 1005;
        public const uint FskStatic2X2Widget = 1006;
        public const uint FskDynamic2X2Widget = 1007;
        public const uint SoundWidget = 1008;
        public const uint UserCategory2X1Widget = 1009;
        public const uint UserName3X1Widget = 1010;
        public const uint UserCategory3X1Widget = 1011;
        public const uint FskStatic1X1Widget = 1012;
        public const uint FskDynamic1X1Widget = 1013;

        public const uint AnalogClock1X1Widget = 1014;
        public const uint AnalogClock2X2Widget = 1015;
        public const uint IndicatorTimeWithSeconds3X1Widget = 1016;
        public const uint IndicatorTime2X1Widget = 1017;
        public const uint IndicatorDateWithYear3X1Widget = 1018;
        public const uint IndicatorDate2X1Widget = 1019;
        public const uint StartProcessWidget = 1020;
        public const uint ServerName2X1Widget = 1021;
        public const uint ServerName3X1Widget = 1022;
        public const uint LockUiWidget = 1023;
        public const uint Tgk2Dynamic2X1Widget = 1024;

        public const uint Time5X3Widget = 1025;
        public const uint DateAndTime5X3Widget = 1026;
        public const uint Date5X3Widget = 1027;
        public const uint IndicatorTimeWithSeconds6X2Widget = 1028;
        public const uint IndicatorTime4X2Widget = 1029;
        public const uint IndicatorDateWithYear6X2Widget = 1030;
        public const uint IndicatorDate4X2Widget = 1031;
        
        /// <summary>
        /// The open-document buttons skip 1104 and 1107.
        /// </summary>
        public const uint OpenSchemeWidget = 1100;
        public const uint OpenEventsArchiveWidget = 1101;
        public const uint OpenTmTreeBrowserWidget = 1102;
        public const uint OpenChartWidget = 1103;
        
        public const uint OpenTmStatusLookupWidget = 1105;
        public const uint OpenTmAnalogLookupWidget = 1106;
        
        public const uint OpenDocumentWidget = 1108;
        public const uint OpenDocumentCatalogWidget = 1109;
        public const uint OpenPlacardsWidget = 1110;
        public const uint OpenOscillogramWidget = 1111;
        public const uint OpenMapWidget = 1112;
        public const uint OpenBookmarkWidget = 1113;
        public const uint OpenTmTagListWidget = 1114;
        public const uint UiProfilesWidget = 1115;

        public const uint OpenDocumentByTagWidget = 1116;
        public const uint OpenCimSchemeWidget = 1117;

        /// <summary>
        /// Map documents run from 1210 to 1218 but skip 1215.
        /// </summary>
        public const uint MapDocument = 1210;
        public const uint MapVzDocument = 1211;
        public const uint MapDesigner = 1212;
        public const uint MapDesignerData = 1213;
        public const uint MapV2Document = 1214;
        public const uint MapV2PlacemarkEditorDocument = 1216;
        public const uint MapV2TmDocument = 1217;
        public const uint MapV2GeocodeDocument = 1218;
        
        /// <summary>
        /// Dummy ids are set far above the other ranges.
        /// </summary>
        public const uint DummyDocument = 100001;
        public const uint DummyWidget = 100002;
        
        /// <summary>
        /// The Test and Input ids below are literals equal to their names, so renaming one of them
        /// does not change its value.
        /// </summary>
        public const string Test01 = "Test01";
        public const string Test02 = "Test02";
        public const string Test03 = "Test03";
        public const string Test04 = "Test04";
        public const string Test05 = "Test05";

        public const string InputString = "InputString";

        public const string D1Input = "D1Input";
        public const string D1Pages = "D1Pages";

        /// <summary>
        /// These three numbers lie between the map range and the dummy ids at 100001.
        /// </summary>
        public const uint SchemaSyb = 5001;
        public const uint SchemaMosk = 5002;

        public const uint OpenDocumentButton = 5012;

        /// <summary>
        /// Lower-cases with the current culture, so ids built from the same monitor name in
        /// different cases collide; a null name throws.
        /// </summary>
        public static string BuildDocFactoryIdForEventMonitor(string monitorId)
        {
            // For example, both "Main" and "MAIN" become "main" here. The result also depends on
            // the thread's culture, so one name can give different ids under different cultures.
            monitorId = monitorId.ToLower();
            // Continuing the example, "Main" gives "EventMonitor-main". These ids are built at
            // runtime and are not among the string constants above, so a new string constant with
            // this prefix could match one of them.
            return $"EventMonitor-{monitorId}";
        }
    }
}
