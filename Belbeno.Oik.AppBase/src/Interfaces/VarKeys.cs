/*
 * Exposes a set of VarKey instances, each wrapping one constant from FactoryIds, so callers can
 * reuse a key instead of constructing one. Each property is a get-only static with an initializer,
 * so its VarKey is created once when the class is initialized, and every later read returns that
 * same instance. Both uint and string ids are passed to new VarKey, so VarKey accepts either kind.
 * Only part of FactoryIds has a key here: no widget id appears, and ids such as Chart, GraphX,
 * AppMonitor, LogMonitor and TmTagListsManager have none.
 */
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Prebuilt keys for the factory ids, so callers share one VarKey per id instead of building
    /// their own.
    /// </summary>
    public static class VarKeys
    {
        /// <summary>
        /// Each key wraps the constant of the same name; a changed id in FactoryIds changes the key
        /// here.
        /// </summary>
        public static VarKey StartPage { get; } = new VarKey(FactoryIds.StartPage);
        /// <summary>
        /// The properties are initialized in the order they are declared, but none reads another,
        /// so reordering them changes nothing.
        /// </summary>
        public static VarKey Search { get; } = new VarKey(FactoryIds.Search);
        public static VarKey EmptyPage { get; } = new VarKey(FactoryIds.EmptyPage);
        public static VarKey CustomPage { get; } = new VarKey(FactoryIds.CustomPage);
        
        /// <summary>
        /// These keys wrap string ids and use the string overload of VarKey, while the page keys
        /// above use the uint one.
        /// </summary>
        public static VarKey About { get; } = new VarKey(FactoryIds.About);
        public static VarKey WhatsNew { get; } = new VarKey(FactoryIds.WhatsNew);
        public static VarKey MainMenu { get; } = new VarKey(FactoryIds.MainMenu);
        public static VarKey ExtraWindowList { get; } = new VarKey(FactoryIds.ExtraWindowList);
        public static VarKey WidgetEditor { get; } = new VarKey(FactoryIds.WidgetEditor);
        public static VarKey WorkspaceSettings { get; } = new VarKey(FactoryIds.WorkspaceSettings);
        public static VarKey BookmarkManager { get; } = new VarKey(FactoryIds.BookmarkManager);
        public static VarKey BookmarkList { get; } = new VarKey(FactoryIds.BookmarkList);
        public static VarKey BarsManager { get; } = new VarKey(FactoryIds.BarsManager);
        public static VarKey UiProfilesManager { get; } = new VarKey(FactoryIds.UiProfilesManager);
        public static VarKey QuickTmTagList { get; } = new VarKey(FactoryIds.QuickTmTagList);

        /// <summary>
        /// Only some scheme ids have keys here. SchemeCatalog, SchemeMenu, SchemePages, the two
        /// 61850 editors and SchemeTmTreeBrowser have none.
        /// </summary>
        public static VarKey Scheme { get; } = new VarKey(FactoryIds.Scheme);
        public static VarKey CimScheme { get; } = new VarKey(FactoryIds.CimScheme);
        public static VarKey SchemeTm { get; } = new VarKey(FactoryIds.SchemeTm);
        public static VarKey CimSchemeSearch { get; } = new VarKey(FactoryIds.CimSchemeSearch);
        public static VarKey SchemeSearch { get; } = new VarKey(FactoryIds.SchemeSearch);
        public static VarKey SchemeBindingsEditor { get; } = new VarKey(FactoryIds.SchemeBindingsEditor);
        public static VarKey SchemeScriptEditor { get; } = new VarKey(FactoryIds.SchemeScriptEditor);
        public static VarKey SchemeScriptLog { get; } = new VarKey(FactoryIds.SchemeScriptLog);

        /// <summary>
        /// Keys are grouped by use, not by id range. ReferenceData, a string id, sits here between
        /// two numeric event ids.
        /// </summary>
        public static VarKey EventsConfigurator { get; } = new VarKey(FactoryIds.EventsConfigurator);
        public static VarKey ReferenceData { get; } = new VarKey(FactoryIds.ReferenceData);
        public static VarKey Alerts { get; } = new VarKey(FactoryIds.Alerts);

        public static VarKey Placards { get; } = new VarKey(FactoryIds.Placards);
        public static VarKey EventsMonitor { get; } = new VarKey(FactoryIds.EventsMonitor);

        /// <summary>
        /// These document keys follow the 700s ids and skip ExcelDashboard, which is placed further
        /// down with the report keys.
        /// </summary>
        public static VarKey DocumentsManager { get; } = new VarKey(FactoryIds.DocumentsManager);
        public static VarKey DocumentsCatalog { get; } = new VarKey(FactoryIds.DocumentsCatalog);
        public static VarKey DocumentsSideCatalog { get; } = new VarKey(FactoryIds.DocumentsSideCatalog);
        public static VarKey PdfViewer { get; } = new VarKey(FactoryIds.PdfViewer);
        public static VarKey WebDashboard { get; } = new VarKey(FactoryIds.WebDashboard);
        public static VarKey WordDashboard { get; } = new VarKey(FactoryIds.WordDashboard);
        public static VarKey SwitchForm { get; } = new VarKey(FactoryIds.SwitchForm);
        public static VarKey OperjEditor { get; } = new VarKey(FactoryIds.OperjEditor);
        public static VarKey Operj { get; } = new VarKey(FactoryIds.Operj);

        public static VarKey EventsArchive { get; } = new VarKey(FactoryIds.EventsArchive);
        public static VarKey EventsArchiveFilter { get; } = new VarKey(FactoryIds.EventsArchiveFilter);

        /// <summary>
        /// SimpleGraph is the only key here from the 400s chart documents, while Oscillogram and
        /// its catalog follow below.
        /// </summary>
        public static VarKey SimpleGraph { get; } = new VarKey(FactoryIds.SimpleGraph);

        /// <summary>
        /// ExcelDashboard wraps 410 from the chart range, yet it is grouped with Report and its
        /// script keys from the 700s.
        /// </summary>
        public static VarKey ExcelDashboard { get; } = new VarKey(FactoryIds.ExcelDashboard);
        public static VarKey Report { get; } = new VarKey(FactoryIds.Report);
        public static VarKey ExcelDashboardScriptEditor { get; } = new VarKey(FactoryIds.ExcelDashboardScriptEditor);
        public static VarKey ExcelDashboardScriptLog { get; } = new VarKey(FactoryIds.ExcelDashboardScriptLog);
        public static VarKey FrequencyControl { get; } = new VarKey(FactoryIds.FrequencyControl);

        public static VarKey Oscillogram { get; } = new VarKey(FactoryIds.Oscillogram);
        public static VarKey OscillogramCatalog { get; } = new VarKey(FactoryIds.OscillogramCatalog);

        /// <summary>
        /// Dummy, Map, MapV2 and the other MapV2 keys drop the Document suffix of the ids they
        /// wrap.
        /// </summary>
        public static VarKey Dummy { get; } = new VarKey(FactoryIds.DummyDocument);

        /// <summary>
        /// MapVz is declared last, though its id 1211 lies between Map at 1210 and MapV2 at 1214.
        /// </summary>
        public static VarKey Map { get; } = new VarKey(FactoryIds.MapDocument);
        public static VarKey MapV2 { get; } = new VarKey(FactoryIds.MapV2Document);
        public static VarKey MapV2PlacemarkEditor { get; } = new VarKey(FactoryIds.MapV2PlacemarkEditorDocument);
        public static VarKey MapV2Tm { get; } = new VarKey(FactoryIds.MapV2TmDocument);
        public static VarKey MapV2Geocode { get; } = new VarKey(FactoryIds.MapV2GeocodeDocument);
        public static VarKey MapVz { get; } = new VarKey(FactoryIds.MapVzDocument);

        /// <summary>
        /// Of the telemetry browsers, only TmTagListsManager has no key, and TmTagListsEditor and
        /// TmTagLists are declared below.
        /// </summary>
        public static VarKey TmTreeBrowser { get; } = new VarKey(FactoryIds.TmTreeBrowser);
        public static VarKey TmTagsCompactSplit { get; } = new VarKey(FactoryIds.TmTagsCompactSplit);
        public static VarKey TmStatusLookup { get; } = new VarKey(FactoryIds.TmStatusLookup);
        public static VarKey TmAnalogLookup { get; } = new VarKey(FactoryIds.TmAnalogLookup);

        public static VarKey TmTagListsEditor { get; } = new VarKey(FactoryIds.TmTagListsEditor);        
        public static VarKey TmTagLists { get; } = new VarKey(FactoryIds.TmTagLists);
        /// <summary>
        /// GraphicPlanList is a string id placed among the numeric telemetry keys.
        /// </summary>
        public static VarKey GraphicPlanList { get; } = new VarKey(FactoryIds.GraphicPlanList);

        public static VarKey TmSideTreeBrowser { get; } = new VarKey(FactoryIds.TmSideTreeBrowser);

        /// <summary>
        /// Svg wraps 111 from the scheme range but is declared here next to the map designer keys.
        /// </summary>
        public static VarKey Svg { get; } = new VarKey(FactoryIds.Svg);
        public static VarKey MapDesigner { get; } = new VarKey(FactoryIds.MapDesigner);
        public static VarKey MapDesignerData { get; } = new VarKey(FactoryIds.MapDesignerData);

        /// <summary>
        /// CimBrowser at 530 is declared before the tree browsers at 510 and 511, so declaration
        /// order here does not follow the ids either.
        /// </summary>
        public static VarKey CimBrowser { get; } = new VarKey(FactoryIds.CimBrowser);
        public static VarKey CimTreeBrowser { get; } = new VarKey(FactoryIds.CimTreeBrowser);
        public static VarKey CimSideTreeBrowser { get; } = new VarKey(FactoryIds.CimSideTreeBrowser);
    }
}
