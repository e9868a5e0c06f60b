/*
 * Provides the view and view model of the widget-bar settings document. When imports are
 * satisfied, ManagerVm resolves the infrastructure, the shell, and three child documents: the
 * widget list, the widget editor and the template list. Activation activates those children, puts
 * the shell into bars-design state and subscribes to bar modification events; deactivation undoes
 * these steps in reverse order. Each bar change re-reads the shell's current design item, points
 * the widget editor at that item's document and requeries command state. Commands export the
 * non-empty bars to XML, import bars from XML, remove the current item, open the settings modal
 * and open the UI profiles document.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.SingletonDocuments.BarsManager
{
    public partial class ManagerView : UserControl, IBarsManagerView
    {
        private readonly IInfrastructure _infr;
        private IBarsManagerDocument _viewModel;

        public ManagerView()
        {
            InitializeComponent();
            _infr = IoC.Get<IInfrastructure>();
        }

        public void OnModelLoaded(IBarsManagerDocument viewModel)
        {
            // ManagerVm.OnViewLoaded calls this and passes itself.
            _viewModel = viewModel;
        }
    }

    [SingletonDocument(FactoryId = "BarsManager"
        , DocumentType = typeof(IBarsManagerDocument)
        , FactoryName = "Настройка панелей виджетов"
    )]
    [ViewType(typeof(ManagerView))]
    [Export(typeof(IBarsManagerDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ManagerVm : Document, IBarsManagerDocument, IPartImportsSatisfiedNotification
    {
        protected IInfrastructure Infr;
        protected IShell Shell;

        private IWidgetList4BarDocument _widgetList;
        public IWidgetList4BarDocument WidgetList { get { return _widgetList; } }

        private IWidgetEditor _widgetEditor;
        public IWidgetEditor WidgetEditor { get { return _widgetEditor; } }

        private IBarsTemplateListDocument _templateList;
        public IBarsTemplateListDocument TemplateList { get { return _templateList; } }

        public ICommand RemoveItemCommand { get; }
        public ICommand EditSettingsCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand GoUiProfilesCommand { get; }

        private bool _isWidgetListVisible = true;
        public bool IsWidgetListVisible
        {
            get => _isWidgetListVisible;
            set => this.SetPropertyValue(ref _isWidgetListVisible, value, () => IsWidgetListVisible);
        }

        public override bool IsSystemDocument => true;

        protected override string GetShortDisplayName()
        {
            return "Настройка панелей виджетов";
        }

        public ManagerVm()
        {
            // CanExecute depends on _currentItem, which RefreshModelAndView updates before calling
            // InvalidateRequerySuggested, so the button is re-enabled or disabled after each bar
            // change.
            RemoveItemCommand = new RelayCommand(_ => { _currentItem?.Owner.RemoveItemWithConfirm(_currentItem); },
                _ => _currentItem != null);

            EditSettingsCommand = new RelayCommand(_ => { BarListVm.ShowModal(); });

            ExportCommand = new RelayCommand(_ =>
            {
                // The bars are materialized once, so the emptiness check and the serializer work
                // on the same set.
                var bars = Infr.Shell.GetNonEmptyBars().ToArray();

                if (bars.Length == 0)
                {
                    ShowToastError("Для экспорта требуется наличие хотя бы одной видимой панели");
                    return;
                }

                string filepath;
                // If no file name is obtained, the command ends with no message.
                if (!Infr.TryGetSaveFileName("xml", "Xml|*.xml", "toolbars", out filepath)) return;

                // A bad path or a locked file when creating the writer is reported with the error
                // toast as well.
                try
                {
                    using (var writer = XmlWriter.Create(filepath, new XmlWriterSettings { Indent = true, IndentChars = " " }))
                    {
                        // Serialization failures show the error toast here, and finally still
                        // closes the writer before using disposes it.
                        try
                        {
                            var barsSerializer = new BarsSerializer();
                            barsSerializer.SerializeToXmlWriter(bars, writer);
                            ShowToast("Текущая настройка панелей сохранена в файл");
                        }
                        catch
                        {
                            ShowToastError("Системная ошибка сохранения панелей в файл");
                        }
                        finally
                        {
                            writer.Close();
                        }
                    }
                }
                catch
                {
                    ShowToastError("Системная ошибка сохранения панелей в файл");
                }

            });

            ImportCommand = new RelayCommand(async _ =>
            {
                string filepath;
                if (!Infr.TryGetOpenFileName("xml", "Xml|*.xml", "toolbars", out filepath)) return;

                try
                {
                    // XDocument.Load is inside the try, so a missing or malformed file gets the
                    // same error toast as a failed load.
                    var xDocument = XDocument.Load(filepath);

                    using (var loader = new BarsLoader())
                    {
                        // The awaited load lies within both the using block and the try, so the
                        // loader is disposed after the load finishes and any failure reaches the
                        // catch.
                        await loader.LoadFromXDocumentAsync(xDocument);
                    }

                    ShowToast("Текущая настройка панелей загружена из файла");
                }
                catch
                {
                    ShowToastError("Ошибка загрузки из файла, возможно файл некорректен");
                }

            });


            GoUiProfilesCommand = new RelayCommand(p => { Infr.Shell.ShowDocument(VarKeys.UiProfilesManager); });
        }

        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();
            OverrideViewType(typeof(ManagerView));
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            Infr = IoC.Get<IInfrastructure>();
            Shell = Infr.Shell;

            _widgetList = IoC.Get<IWidgetList4BarDocument>();
            _widgetEditor = IoC.Get<IWidgetEditor>();
            _templateList = IoC.Get<IBarsTemplateListDocument>();
        }

        private IBarsManagerView _view;

        protected override void OnViewAttached(object view, object context)
        {
            // A second, different view throws, so this document supports one view only; Requires
            // then rejects a view that does not implement IBarsManagerView.
            if (_view != null && view != _view) Throws.Error();

            _view = view as IBarsManagerView;
            Requires.Reference.NotNull(_view, nameof(IBarsManagerView));
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Relies on OnViewAttached having set _view before the view loads.
            _view.OnModelLoaded(this);
        }

        public override object GetView(object context = null)
        {
            // Once a view is attached, the same instance is returned instead of a new one.
            return _view ?? base.GetView(context);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // The three child documents share the manager's lifetime: they are activated here and
            // deactivated in OnDeactivate.
            _widgetList.Activate();
            _widgetEditor.Activate();
            _templateList.Activate();

            // The shell stays in bars-design state only while this document is active;
            // OnDeactivate sets it back to false.
            Shell.SetBarsState(true);

            // The handler is added on each activation and removed on each deactivation, so
            // repeated activations do not stack handlers.
            Infr.BarModifiedEvent.AddHandler(OnBarModified);

            RefreshModelAndView();
        }


        protected override void OnDeactivate(bool close)
        {
            // Clearing the item disables RemoveItemCommand while the document is inactive; the
            // steps that follow undo the activation in reverse order.
            _currentItem = null;

            Infr.BarModifiedEvent.RemoveHandler(OnBarModified);

            Shell.SetBarsState(false);

            _widgetList.Deactivate(close);
            _widgetEditor.Deactivate(close);
            _templateList.Deactivate(close);

            base.OnDeactivate(close);
        }

        private void OnBarModified(EnumBarModifyingType code, IGridBar bar)
        {
            // The modification type and bar are ignored; every change causes a full refresh.
            RefreshModelAndView();
        }

        private IGridBarItem _currentItem = null;

        private void RefreshModelAndView()
        {
            _currentItem = Shell.BarsDesignItem;

            // When the shell has no design item, the editor gets a null target and the remove
            // command is disabled.
            _widgetEditor.SetTarget(_currentItem?.Document, DocumentRole.BarItem);

            RefreshView();
            CommandManager.InvalidateRequerySuggested();
        }

        public override void CollectContextMenu(CollectorContext context)
        {
            base.CollectContextMenu(context);

            var items = context.EnsureBedItems();

            // The settings, export and import commands are added to the items returned by
            // EnsureBedItems, after whatever the base class collected.
            items.Add(new CommandItem { DisplayName = "Видимость и размер панелей", Command = EditSettingsCommand });
            items.Add(new SeparatorItem());
            items.Add(new CommandItem { DisplayName = "Экспорт панелей в файл", Command = ExportCommand });
            items.Add(new CommandItem { DisplayName = "Импорт панелей из файла", Command = ImportCommand });
        }
    }
}
