/*
 * Configures widget bars through a system document that combines a widget list, a widget editor
 * and a template list, all resolved from the IoC container once MEF imports are satisfied.
 * Activation activates those three children, switches the shell into bar-design state, subscribes
 * to bar-modified events and refreshes. Deactivation clears the selection, unsubscribes, leaves
 * bar-design state and deactivates the children. Every refresh takes the shell's current bar
 * design item, points the widget editor at its document and asks WPF to requery commands. Export
 * and import move the non-empty bars to and from an XML file and report the outcome with toasts.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.SingletonDocuments.BarsManager;

/// <summary>
/// Exported NonShared, so each MEF resolution of IBarsManagerDocument creates a new instance; the
/// SingletonDocument attribute registers it under the "BarsManager" factory id.
/// </summary>
[SingletonDocument(
    FactoryId = "BarsManager",
    DocumentType = typeof(IBarsManagerDocument),
    FactoryName = "Настройка панелей виджетов"
)]
[Export(typeof(IBarsManagerDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class BarsManagerDocumentViewModel : Document, IBarsManagerDocument, IPartImportsSatisfiedNotification
{
    /// <summary>
    /// Infr and Shell stay null until OnImportsSatisfied assigns them, so no command or lifecycle
    /// method can run before composition completes.
    /// </summary>
    protected IInfrastructure Infr;
    protected IShell Shell;
    
    private IWidgetList4BarDocument _widgetList;
    private IWidgetEditorDocument _widgetEditor;
    private IBarsTemplateList _templateList;
    public IWidgetList4BarDocument WidgetList => _widgetList;
    public IWidgetEditorDocument WidgetEditor => _widgetEditor;
    public IBarsTemplateList TemplateList => _templateList;
    
    /// <summary>
    /// Bar item selected in the shell's design mode; it is reloaded on each refresh, cleared on
    /// deactivation, and gates RemoveItemCommand.
    /// </summary>
    private IGridBarItem? _currentItem;
    
    public ICommand RemoveItemCommand { get; }
    public ICommand EditSettingsCommand { get; }
    public ICommand ExportCommand { get; }
    public ICommand ImportCommand { get; }
    public ICommand GoUiProfilesCommand { get; }
    
    private bool _isWidgetListVisible = true;

    public bool IsWidgetListVisible
    {
        get => _isWidgetListVisible;
        set => this.SetPropertyValue(ref _isWidgetListVisible, value);
    }
    
    public BarsManagerDocumentViewModel()
    {
        // Removal is handed to the item's owning bar, which asks for confirmation; the command is
        // enabled only while an item is selected.
        RemoveItemCommand = new RelayCommand(
            _ => { _currentItem?.Owner.RemoveItemWithConfirm(_currentItem); },
            _ => _currentItem != null
        );
        EditSettingsCommand = new RelayCommand(_ => { BarsListViewModel.ShowModal(); });
        ExportCommand = new RelayCommand(_ =>
        {
            // Only non-empty bars are exported; with none, an error toast appears before any file
            // dialog opens, and a cancelled dialog ends the command silently.
            var bars = Infr.Shell.GetNonEmptyBars().ToArray();
            if (bars.Length == 0)
            {
                ShowToastError("Для экспорта требуется наличие хотя бы одной видимой панели");
                return;
            }

            if (!Infr.TryGetSaveFileName("xml", "Xml|*.xml", "toolbars", out var path))
            {
                return;
            }
            var writerSettings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = " ",
            };
            // The writer is created inside the try block, so an invalid or locked path shows the
            // error toast as well.
            XmlWriter? xmlWriter = null;
            try
            {
                xmlWriter = XmlWriter.Create(path!, writerSettings);
                new BarsSerializer().SerializeToXmlWriter(bars, xmlWriter);
                ShowToast("Текущая настройка панелей сохранена в файл");
            }
            catch
            {
                ShowToastError("Системная ошибка сохранения панелей в файл");
            }
            finally
            {
                // Closing in finally releases the file after a serializer failure too; the writer
                // is still null if Create itself threw.
                xmlWriter?.Close();
            }
        });
        ImportCommand = new RelayCommand(
            async _ =>
            {
                if (!Infr.TryGetOpenFileName("xml", "Xml|*.xml", "toolbars", out var path))
                {
                    return;
                }

                try
                {
                    var xDocument = XDocument.Load(path!);
                    using var loader = new BarsLoader();
                    await loader.LoadFromXDocumentAsync(xDocument);
                    ShowToast("Текущая настройка панелей загружена из файла");
                }
                catch
                {
                    ShowToastError("Ошибка загрузки из файла, возможно файл некорректен");
                }
            }
        );
        GoUiProfilesCommand = new RelayCommand(
            _ => { Infr.Shell.ShowDocument(VarKeys.UiProfilesManager); }
        );
    }

    protected override string GetShortDisplayName() => "Настройка панелей виджетов";
    
    public override bool IsSystemDocument => true;

    /// <summary>
    /// Dependencies are pulled from IoC here rather than imported by attribute; OnActivate and the
    /// commands dereference them, so this has to run first.
    /// </summary>
    void IPartImportsSatisfiedNotification.OnImportsSatisfied()
    {
        Infr = IoC.Get<IInfrastructure>();
        Shell = Infr.Shell;
        _widgetList = IoC.Get<IWidgetList4BarDocument>();
        _widgetEditor = IoC.Get<IWidgetEditorDocument>();
        _templateList = IoC.Get<IBarsTemplateList>();
    }
    
    private IBarsManagerDocumentView? _view;
    /// <summary>
    /// Only one view may attach: a different view throws, and a view that does not implement
    /// IBarsManagerDocumentView throws ArgumentNullException.
    /// </summary>
    protected override void OnViewAttached(object view, object context)
    {
        if (_view != null && view != _view)
        {
            throw new SystemException("ERROR");
        }
        _view = view as IBarsManagerDocumentView;
        ArgumentNullException.ThrowIfNull(_view, nameof(IBarsManagerDocumentView));
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        _view.OnModelLoaded(this);
    }

    /// <summary>
    /// Returns the cached view so the same instance is reused on later displays.
    /// </summary>
    public override object GetView(object? context = null) => _view ?? base.GetView(context);
    
    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        _widgetList.Activate();
        _widgetEditor.Activate();
        _templateList.Activate();
        Shell.SetBarsState(true);
        // Added on activation and removed on deactivation, so an inactive document does not
        // refresh on bar changes.
        Infr.BarModifiedEvent.AddHandler(OnBarModified);
        RefreshModelAndView();
    }

    protected override void OnDeactivate(bool close)
    {
        // Clearing the selection disables RemoveItemCommand until the next refresh.
        _currentItem = null;
        Infr.BarModifiedEvent.RemoveHandler(OnBarModified);
        Shell.SetBarsState(false);
        _widgetList.Deactivate(close);
        _widgetEditor.Deactivate(close);
        _templateList.Deactivate(close);
        base.OnDeactivate(close);
    }

    /// <summary>
    /// The modification type and the bar are ignored; any change triggers a full refresh.
    /// </summary>
    private void OnBarModified(EnumBarModifyingType code, IGridBar bar)
    {
        RefreshModelAndView();
    }

    private void RefreshModelAndView()
    {
        _currentItem = Shell.BarsDesignItem;
        _widgetEditor.SetTarget(_currentItem?.Document, DocumentRole.BarItem);
        RefreshView();
        // Makes WPF re-evaluate CanExecute, so the enabled state of RemoveItemCommand follows the
        // new _currentItem.
        CommandManager.InvalidateRequerySuggested();
    }
    
    /// <summary>
    /// Adds the settings, export and import entries, with a separator after settings; RemoveItem
    /// and GoUiProfiles are not offered here.
    /// </summary>
    public override void CollectContextMenu(CollectorContext context)
    {
        base.CollectContextMenu(context);
        var bed = context.EnsureBedItems();
        bed.Add(new CommandItem
        {
            DisplayName = "Видимость и размер панелей",
            Command = EditSettingsCommand
        });
        bed.Add(new SeparatorItem());
        bed.Add(new CommandItem
        {
            DisplayName = "Экспорт панелей в файл",
            Command = ExportCommand,
        });
        bed.Add(new CommandItem
        {
            DisplayName = "Импорт панелей из файла",
            Command = ImportCommand,
        });
    }
}
