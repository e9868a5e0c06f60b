/*
 * Builds the start page tab as two bindable lists, both filled once in the constructor. One list
 * holds document tiles: a fixed set, then entries that depend on feature switches, the event
 * monitors the broker reports and an app setting. The other holds bookmarks taken from the data
 * context's own page collection. The view calls OpenDocument on a tile click, which hands the
 * tile's factory and document keys to the shell. It calls OpenBookmark to rebuild a saved page
 * into this tab's workspace holder.
 */
using Caliburn.Micro;

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Belbeno.Oik.Utils;

using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.Resources;
using AppBaseNs.TmServices;
using System.Windows;
using System.Xml.Linq;

namespace AppBaseNs.Ui.Documents.StartPage;

/// <summary>
/// Registers the page as regular document factory 1, created fresh for each request because the
/// export is non-shared.
/// </summary>
[RegularDocument(
	FactoryId = 1,
	FactoryName = "Новая вкладка",
	DocumentType = typeof(IStartPage)
)]
[Export(typeof(IStartPage)), PartCreationPolicy(CreationPolicy.NonShared)]
public class StartPageViewModel : Document, IStartPage
{
	private readonly IShell _shell;
	private readonly IInfrastructure _infr;

	[ImportingConstructor]
	public StartPageViewModel(IShell shell, IInfrastructure infr) {
		_shell = shell;
		_infr = infr;

		DisplayName = "Новая вкладка";
		// Both collections must exist before the populate calls below, which add straight into
		// them.
		StartPageDocuments        = new BindableCollection<StartPageDocument>();
		StartPageBookmarks        = new BindableCollection<StartPageBookmark>();

		PopulateStartPageItemsDocuments();
		
		PopulateStartPageItemsBookmarks();
	}

	public IObservableCollection<StartPageDocument> StartPageDocuments { get; }
	public IObservableCollection<StartPageBookmark> StartPageBookmarks { get; }

	protected override void OnBaseCreated() {
		base.OnBaseCreated();
		OverrideViewType(typeof(StartPageView));
	}

	/// <summary>
	/// Contains no await, so it runs to the end inside the constructor; a null own-page collection
	/// leaves the bookmark list empty.
	/// </summary>
	private async void PopulateStartPageItemsBookmarks()
	{
		var bookmarksDict = _infr.DataContext.OwnPageCollection;
		if (bookmarksDict == null) return;
		bookmarksDict.Values.ForEach(dto => {
			StartPageBookmarks.Add(new StartPageBookmark(_infr, dto));
		});
	}

	private void PopulateStartPageItemsDocuments() {
		// Tiles appear in this order; the map tile is the only one given a fourth argument, which
		// repeats its target key.
		StartPageDocuments.AddRange(new[] {
			new StartPageDocument("Документы",           ImageUri.StartPageDocumentCatalog, VarKeys.DocumentsCatalog),
			new StartPageDocument("Карта",               ImageUri.StartPageMapV2,           VarKeys.MapV2,             VarKeys.MapV2),
			new StartPageDocument("База данных телеметрии", ImageUri.StartPageTmTree,           VarKeys.TmTreeBrowser),
			new StartPageDocument("Архив событий",       ImageUri.StartPageEventsArchive,   VarKeys.EventsArchive),
			new StartPageDocument("Графики",             ImageUri.StartPageSimpleGraph,     VarKeys.SimpleGraph),
			new StartPageDocument("Осциллограммы",       ImageUri.StartPageOscillogram,     VarKeys.Oscillogram),
			new StartPageDocument("Контроль сигналов",   ImageUri.StartPageTmStatusLookup,  VarKeys.TmStatusLookup),
			new StartPageDocument("Контроль измерений",  ImageUri.StartPageTmAnalogLookup,  VarKeys.TmAnalogLookup),
			new StartPageDocument("Плакаты и значки",    ImageUri.StartPagePlacards,        VarKeys.Placards),
			new StartPageDocument("Монитор тревог",      ImageUri.StartPageAlerts,          VarKeys.Alerts),
			new StartPageDocument("Пользователь- ские списки", ImageUri.StartPageTmTagLists,      VarKeys.TmTagLists),
		});
		if (Feature.Search.IsEnabled) {
			StartPageDocuments.Add(new StartPageDocument("Поиск", ImageUri.StartPageSearch, VarKeys.Search));
		}
		// With monitors present, each one implementing ITmEventMonitor gets its own tile carrying
		// its id as the document key; with none, a single configuration tile is added instead.
		IReadOnlyCollection<TmEventMonitor> monitors = _infr.TmEventBroker.GetMonitors();
		if (monitors.Any()) {
			StartPageDocuments.AddRange(monitors.OfType<ITmEventMonitor>().Select(monitor => new StartPageDocument(monitor.Name, ImageUri.StartPageEventsMonitor, VarKeys.EventsMonitor, new VarKey(monitor.Id))));
		} else {
			StartPageDocuments.Add(new StartPageDocument("Настройка событий", ImageUri.StartPageEventsMonitor, VarKeys.EventsConfigurator));
		}

		// Settings are read once per start page, so a changed setting shows only on a newly
		// created page.
		if (_infr.DataContext.GetAppSettings().ShowDeprecatedMap) {
			StartPageDocuments.Add(new StartPageDocument("Карта (устаревш.)", ImageUri.StartPageMap, VarKeys.Map));
		}
		if (Feature.EmptyPageTest.IsEnabled) {
			StartPageDocuments.Add(new StartPageDocument("Пустая вкладка",          ImageUri.StartPageWidgets, VarKeys.EmptyPage));
			StartPageDocuments.Add(new StartPageDocument("Страница пользователя",  ImageUri.StartPageWidgets, VarKeys.CustomPage));
		}
		if (Feature.DevOnly.IsEnabled) {
			StartPageDocuments.Add(new StartPageDocument("CIM",                 ImageUri.StartPageTmTree, VarKeys.CimBrowser));
			StartPageDocuments.Add(new StartPageDocument("Документы +",         ImageUri.StartPageDocumentCatalog, VarKeys.DocumentsManager) );
			StartPageDocuments.Add(new StartPageDocument("Телепараметры (Compact)",            ImageUri.StartPageTmTree, VarKeys.TmTagsCompactSplit));
			StartPageDocuments.Add(new StartPageDocument("Dummy", null, VarKeys.Dummy));
		}
	}

	public async void OpenDocument(MouseButtonEventArgs eventArgs, StartPageDocument document) {
		// Opens only when the release lands on the same element that received the last left-button
		// press, so a press elsewhere dragged onto a tile does nothing.
		if (eventArgs.OriginalSource != Bootstrapper.LastMouseLeftButtonDownEventInfo!.OriginalSource)
			return;
		// With the alternative modifier held, the document opens in a new tab; otherwise it
		// replaces this tab's content, with the shell deciding whether singleton behaviour is
		// suppressed.
		if (_shell.IsAlternativeModifierOn()) {
			_shell.OpenDocumentInNewTab(document.TargetFactoryId, document.TargetDocId, null, true, true);
		}
		else {
			_shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), document.TargetFactoryId, document.TargetDocId, null, _shell.IsSuppressSingleton());
		}
	}
	public void OpenBookmark(StartPageBookmark item) {
		// The returned task is not awaited, so the click handler returns before the workspace
		// finishes building.
		_infr.BuildAndActivateWorkspaceAsync(TryGetWorkspaceHolder(), item.Id, item.XmlContent, item.Name, false, LoadOptions.None);
	}
}
