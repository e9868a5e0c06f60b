/*
 * Builds the start page for a new tab: a view model with two bindable collections, one of tiles
 * that open other document types and one of saved bookmarks. The constructor fills both. Tiles
 * come from a fixed list plus entries that depend on feature flags, event monitors, model
 * contents, app settings and a debug flag. Bookmarks come from the data context's own pages.
 * Clicking a tile asks the shell to open its target factory here or in a new tab, and opening a
 * bookmark rebuilds a workspace from its stored XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.Resources;
using AppBaseNs.ShellServices;
using AppBaseNs.TmServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;

namespace AppBaseNs.Ui.Documents.StartPage;
[RegularDocument(FactoryId = FactoryIds.StartPage, DocumentType = typeof(IStartPageDocument), FactoryName = "Новая вкладка")]
[Export(typeof(IStartPageDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class StartPageDocumentViewModel : Document, IStartPageDocument
{
  private readonly IShell _shell;
  private readonly IInfrastructure _infr;
  /// <summary>
  /// Tiles appear in the order of the Add calls in PopulateStartPageItemsDocuments.
  /// </summary>
  public IObservableCollection<StartPageDocument> StartPageDocuments { get; }
  public IObservableCollection<StartPageBookmark> StartPageBookmarks { get; }

  [ImportingConstructor]
  public StartPageDocumentViewModel(IShell shell, IInfrastructure infr)
  {
    _shell = shell;
    _infr = infr;

    DisplayName = "Новая вкладка";
    StartPageDocuments = new BindableCollection<StartPageDocument>();
    StartPageBookmarks = new BindableCollection<StartPageBookmark>();
    // Both fill steps read _infr, so they must run after the fields are assigned.
    PopulateStartPageItemsDocuments();
    PopulateStartPageItemsBookmarks();
  }

  private async void PopulateStartPageItemsBookmarks()
  {
    // A null OwnPageCollection adds nothing and leaves the list empty; otherwise each stored page
    // DTO becomes one StartPageBookmark, in the order Values yields them.
    _infr.DataContext.OwnPageCollection?.Values.ForEach(dto => StartPageBookmarks.Add(new(_infr, dto)));
  }

  private void PopulateStartPageItemsDocuments()
  {
    StartPageDocuments.AddRange(new[]
    {
      new StartPageDocument("Документы",                 ImageUri.StartPageDocumentCatalog,VarKeys.DocumentsCatalog),
      new StartPageDocument("Карта",                     ImageUri.StartPageMapV2, VarKeys.MapV2,VarKeys.MapV2),
      new StartPageDocument("База данных телеметрии",    ImageUri.StartPageTmTree, VarKeys.TmTreeBrowser),
      new StartPageDocument("Архив событий",             ImageUri.StartPageEventsArchive, VarKeys.EventsArchive),
      new StartPageDocument("Графики",                  ImageUri.StartPageSimpleGraph, VarKeys.SimpleGraph),
      new StartPageDocument("Осциллограммы",             ImageUri.StartPageOscillogram, VarKeys.Oscillogram),
      new StartPageDocument("Контроль сигналов",           ImageUri.StartPageTmStatusLookup,VarKeys.TmStatusLookup),
      new StartPageDocument("Контроль измерений",     ImageUri.StartPageTmAnalogLookup, VarKeys.TmAnalogLookup),
      new StartPageDocument("Плакаты и значки",          ImageUri.StartPagePlacards, VarKeys.Placards),
      new StartPageDocument("Монитор тревог",            ImageUri.StartPageAlerts, VarKeys.Alerts),
      new StartPageDocument("Пользователь- ские списки", ImageUri.StartPageTmTagLists,VarKeys.TmTagLists),
    });
    if (Feature.Search.IsEnabled)
      StartPageDocuments.Add(new("Поиск", ImageUri.StartPageSearch, VarKeys.Search));
    StartPageDocuments.Add(new("Оперативные журналы", ImageUri.StartPageTmTree, VarKeys.Operj));
    // With at least one monitor, each one implementing ITmEventMonitor gets its own tile carrying
    // its Id as document id, so three monitors give three tiles; with none, a single configurator
    // tile is shown instead.
    var monitors = _infr.TmEventBroker.GetMonitors();
    if (monitors.Count > 0)
      StartPageDocuments.AddRange(monitors.OfType<ITmEventMonitor>().Select(monitor =>
        new StartPageDocument(monitor.Name, ImageUri.StartPageEventsMonitor, VarKeys.EventsMonitor, new VarKey(monitor.Id))));
    else
      StartPageDocuments.Add(new("Настройка событий", ImageUri.StartPageEventsMonitor, VarKeys.EventsConfigurator));
    // The model browser tile is added only when the CIM model tree has entries.
    if (_infr.DataContext.CimModel.Tree.Count > 0)
      StartPageDocuments.Add(new("База данных модели", ImageUri.StartPageTmTree, VarKeys.CimTreeBrowser));

    if (_infr.DataContext.GetAppSettings().ShowDeprecatedMap)
      StartPageDocuments.Add(new("Карта (устаревш.)", ImageUri.StartPageMap, VarKeys.Map));
    if (Feature.EmptyPageTest.IsEnabled)
    {
      StartPageDocuments.Add(new("Пустая вкладка", ImageUri.StartPageWidgets, VarKeys.EmptyPage));
      StartPageDocuments.Add(new("Страница пользователя", ImageUri.StartPageWidgets, VarKeys.CustomPage));
    }
    if (Belbeno.Oik.Utils.DebugUtils.IsJohnDebug)
    {
      StartPageDocuments.Add(new("CIM", ImageUri.StartPageTmTree, VarKeys.CimBrowser));
      StartPageDocuments.Add(new("Dummy", null, VarKeys.Dummy));
    }
  }

#region implementation
  public async void OpenDocument(MouseButtonEventArgs eventArgs, StartPageDocument document)
  {
    // A click is ignored unless its original source is the element the bootstrapper recorded for
    // the last left-button press, so a release on a tile after a press elsewhere opens nothing.
    if (eventArgs.OriginalSource != Bootstrapper.LastMouseLeftButtonDownEventInfo.OriginalSource)
    {
      return; //для фикса бага по двойному клику в дереве
    }
    // With the shell's alternative modifier held, the target opens in a new tab; otherwise it
    // opens in this tab's workspace holder and passes on the shell's singleton-suppression state.
    if (_shell.IsAlternativeModifierOn())
      _shell.OpenDocumentInNewTab(document.TargetFactoryId, document.TargetDocId);
    else
      _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), document.TargetFactoryId, document.TargetDocId,
        isSuppressSingleton: _shell.IsSuppressSingleton());
  }

  public void OpenBookmark(StartPageBookmark item)
  {
    // The bookmark's Id, stored XML and Name are handed to the infrastructure, which builds the
    // workspace in this document's holder.
    _infr.BuildAndActivateWorkspaceAsync(TryGetWorkspaceHolder(), item.Id, item.XmlContent, item.Name);
  }
#endregion
}

/// <summary>
/// Tile data that cannot change after construction: a caption, an optional icon, the factory to
/// open and an optional document id passed along with it.
/// </summary>
public class StartPageDocument
{
  public string Name { get; }
  public Uri? ImageUri { get; }
  public VarKey TargetFactoryId { get; }
  public VarKey TargetDocId { get; }

  /// <summary>
  /// Leaves TargetDocId at its default, for tiles that open a factory without a specific document.
  /// </summary>
  public StartPageDocument(string name, Uri? imageUri, VarKey targetFactoryId)
  {
    Name = name;
    ImageUri = imageUri;
    TargetFactoryId = targetFactoryId;
  }

  public StartPageDocument(string name, Uri? imageUri, VarKey targetFactoryId, VarKey targetDocId) : this(name, imageUri, targetFactoryId)
  {
    TargetDocId = targetDocId;
  }
}

public class StartPageBookmark : EditableBookmark
{
  public StartPageBookmark(IInfrastructure infr, PageDto dto)
  {
    // The bookmark's fields are filled by copying the page DTO into this instance.
    dto.CopyTo(this);
  }
}
