/*
 * Shows COMTRADE oscillograms in a document whose side screen holds a catalog document. On the
 * first polling activation the catalog is loaded, and the document stays busy until
 * OnCatalogLoaded is called. Opening an item downloads its files to a local folder and finds a
 * .cff file, or a .cfg with a matching .dat. It then parses the result into Channels, giving each
 * analog channel Y-axis bounds. OnInitialize must run before polling starts, because it sets up
 * _catalogDocument, which every later catalog call uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Chart.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using RelayCommand = Tin.Core.Commands.RelayCommand;

namespace Belbeno.Oik.Modules.Chart.Documents.Oscillogram
{
    /// <summary>
    /// NonShared creation makes MEF build a new view model for each opened document, so oscillogram
    /// state is never shared between tabs.
    /// </summary>
    [RegularDocument(FactoryId = FactoryIds.Oscillogram, DocumentType = typeof(IOscillogramDocument), FactoryName = "Осцилограммы COMTRADE", IconKey = "|TabOscillogram")]
    [Export(typeof(IOscillogramDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OscillogramDocumentViewModel : Document, IOscillogramDocument
    {
        private readonly AppBaseNs.Interfaces.IInfrastructure _infr;
        private readonly IOikDataApi _api;
        /// <summary>
        /// Stays null until OnViewLoaded runs or if the view is not an IOscillogramDocumentView,
        /// which is why ZoomIn and ZoomOut use null-conditional calls.
        /// </summary>
        private IOscillogramDocumentView _view;
        private OscillogramItem oscillogram;
        private SideScreenItem _catalogScreen;
        private IOscillogramCatalogDocument _catalogDocument;
        private Size zoom;
        private bool isBusy;
        private bool isCatalogLoaded;

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.CurrentContextOnly;

        /// <inheritdoc />
        public SideScreen SideScreen { get; }

        public OscillogramItem CurrentOscillogram
        {
            get => oscillogram;
            private set
            {
                if (Equals(oscillogram, value))
                    return;
                oscillogram = value;
                // IsCatalogHintVisible depends on the current oscillogram, so it has to be raised
                // alongside this property.
                OnPropertyChanged(nameof(IsCatalogHintVisible));
                OnPropertyChanged();
            }
        }

        [ImportingConstructor]
        public OscillogramDocumentViewModel(IOikDataApi api, AppBaseNs.Interfaces.IInfrastructure infr)
        {
            _api = api;
            _infr = infr;
            DisplayName = "Осциллограммы";
            // Assigned through the property, so Zoom starts at 1×1 scale and listeners are
            // notified.
            Zoom = new Size(1, 1);
            SideScreen = new SideScreen {Parent = this};
            UpdateCatalogCommand = new RelayCommand(_ => UpdateCatalog());
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _catalogScreen = SideScreen.AddItem(VarKeys.OscillogramCatalog);
            // Stays null if the side-screen item yields no IOscillogramCatalogDocument; SetOwner
            // then gives the catalog a reference back to this document.
            _catalogDocument = _catalogScreen?.GetDocument() as IOscillogramCatalogDocument;
            _catalogDocument?.SetOwner(this);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _view = view as IOscillogramDocumentView;
        }

        /// <summary>
        /// This is async void, so exceptions not caught here escape to the caller's context. Later
        /// activations return at once, so the catalog loads once per document.
        /// </summary>
        protected override async void OnPollingActivated(bool isFirst)
        {
            if (!isFirst)
                return;
            // Busy stays set until the catalog document calls OnCatalogLoaded; this method
            // clears it only when loading fails.
            IsBusy = true;
            try
            {
                await _catalogDocument.LoadCatalog();
            }
            catch (Exception e)
            {
                IsBusy = false;
                ShowToastError(e.Message);
            }
        }

        /// <summary>
        /// Size.Equals compares width and height by value, so assigning the same scale raises no
        /// PropertyChanged.
        /// </summary>
        public Size Zoom
        {
            get => zoom;
            set
            {
                if (Size.Equals(zoom, value))
                    return;
                zoom = value;
                OnPropertyChanged();
            }
        }

        public IObservableCollection<ComtradeChannel> Channels { get; } = new BindableCollection<ComtradeChannel>();

        public bool IsBusy
        {
            get => isBusy;
            private set
            {
                if (isBusy == value)
                    return;
                isBusy = value;
                OnPropertyChanged();
            }
        }

        public bool IsCatalogLoaded
        {
            get => isCatalogLoaded;
            private set
            {
                if (isCatalogLoaded == value)
                    return;
                isCatalogLoaded = value;
                OnPropertyChanged(nameof(IsCatalogHintVisible));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The hint shows only between the catalog finishing its load and the first oscillogram
        /// being opened.
        /// </summary>
        public bool IsCatalogHintVisible => IsCatalogLoaded && CurrentOscillogram == null;

        public ICommand UpdateCatalogCommand { get; }

        /// <summary>
        /// Shows the catalog panel and clears the busy flag that OnPollingActivated left set.
        /// </summary>
        public void OnCatalogLoaded()
        {
            SideScreen.ShowPanel(_catalogScreen);
            IsCatalogLoaded = true;
            IsBusy = false;
        }

        /// <summary>
        /// This is the refresh path used by UpdateCatalogCommand. Unlike the first load, it clears
        /// busy itself after the await and does not change IsCatalogLoaded.
        /// </summary>
        private async void UpdateCatalog()
        {
            IsBusy = true;
            await _catalogDocument.LoadCatalog();
            SideScreen.ShowPanel(_catalogScreen);
            IsBusy = false;
        }

        /// <summary>
        /// Parameterless entry point that downloads whatever is open; with no current oscillogram,
        /// the overload does nothing.
        /// </summary>
        public async void DownloadOscillogram()
        {
            await DownloadOscillogram(CurrentOscillogram);
        }

        public async Task DownloadOscillogram(OscillogramItem oscillogram)
        {
            // Nothing happens, not even a toast, when the oscillogram is null or TryGetFolderPath
            // yields no folder.
            if (oscillogram != null && _infr.TryGetFolderPath(out var oscillogramFolder))
            {
                var success = await _api.DownloadComtradeFile(oscillogram.FullName, oscillogramFolder, PreferApi.Auto);
                if (success)
                {
                    ShowToast("Файлы осцилограммы успешно скачаны");
                }
                else
                {
                    ShowToastError("Ошибка скачивания файлов осциллограммы");
                }
            }
        }

        public void ToggleCatalog()
        {
            SideScreen.TogglePanel(_catalogScreen);
        }

        public async Task OpenOscillogram(OscillogramItem oscillogram)
        {
            IsBusy = true;
            try
            {
                var oscillogramFolder = _infr.EnsureOscillogramsPath();
                // The download's result isn't checked here; a failed download shows up later, when
                // FindComtradeFile finds no files and the parse step reports it.
                await _api.DownloadComtradeFile(oscillogram.FullName, oscillogramFolder, PreferApi.Auto);
                var oscellogramFilePathWithoutExtension = Path.Combine(oscillogramFolder, oscillogram.FullNameWithoutExtension);
                // The private overload catches its own errors and reports them in a toast. The
                // lines after it therefore still run, setting DisplayName and CurrentOscillogram
                // and hiding the panel, even when parsing failed.
                OpenOscillogram(oscellogramFilePathWithoutExtension);
                DisplayName = oscillogram.FullNameWithoutExtension;
                CurrentOscillogram = oscillogram;
                SideScreen.HidePanel();
            }
            catch (Exception e)
            {
                ShowToastError(e.Message);
            }
            finally
            {
                // Clears busy on both success and failure of the download.
                IsBusy = false;
            }
        }

        private void OpenOscillogram(string path)
        {
            try
            {
                // Ищем COMTRADE файлы по пути
                var comtradeFile = FindComtradeFile(path);
                // Парсим осциллограмму
                var parser = new ComtradeParser();
                var result = parser.Parse(comtradeFile);

                // Заполняем список каналов
                Channels.Clear();
                foreach (var channelData in result.Channels)
                {
                    var channel = new ComtradeChannel
                    {
                        Name = channelData.Name,
                        IsDigital = channelData.IsDigital,
                        DataSource = channelData.DataPoints.Select(p => new PlotInfo { TimePoint = p.TimePoint, Value = p.Value }).ToList()
                    };

                    Channels.Add(channel);

                    // Рассчитываем Y bounds для аналоговых каналов
                    if (!channel.IsDigital)
                    {
                        // With two steps, values from 0 to 10 give min 0, max 10 and Step 5. A
                        // flat signal at 3 becomes 2 to 4 with Step 1. Digital channels keep the
                        // default bounds of 0.
                        channel.CalculateYAxisBounds(2);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowToastError("Ошибка загрузки осциллограммы: " + ex.Message);
            }
        }

        /// <summary>
        /// Looks for the single-file .cff format first. For a base path like "rec", it returns
        /// "rec.cff" if that exists. Otherwise it returns "rec.cfg", but only when "rec.dat" is
        /// also present. Every other case throws FileNotFoundException, which the caller shows in a
        /// toast.
        /// </summary>
        private string FindComtradeFile(string filePathWithoutExtension)
        {
            var cffFile = filePathWithoutExtension + ".cff";
            if (File.Exists(cffFile))
                return cffFile;

            var cfgFile = filePathWithoutExtension + ".cfg";
            if (File.Exists(cfgFile))
            {
                var datFile = filePathWithoutExtension + ".dat";
                if (File.Exists(datFile))
                    return cfgFile;
                throw new FileNotFoundException("DAT файл не найден: " + datFile);
            }

            throw new FileNotFoundException("COMTRADE файлы не найдены по пути: " + filePathWithoutExtension + ".*");
        }

        /// <summary>
        /// Zoom buttons change the view's width directly instead of changing the Zoom property;
        /// they do nothing until a view is attached.
        /// </summary>
        public void ZoomIn()
        {
            _view?.IncWidth();
        }

        public void ZoomOut()
        {
            _view?.DecWidth();
        }

        /// <summary>
        /// Provides the toolbar content shown in the workspace bar for this document.
        /// </summary>
        protected override ICustomTools CreateToolsForExportToWorkspaceBar()
        {
            return new OscillogramTools(this);
        }

        /// <summary>
        /// Builds the tool menu, whose single entry reuses UpdateCatalogCommand to reload the
        /// catalog.
        /// </summary>
        public override IList<ItemBase> CollectToolMenu()
        {
            var menu = new List<ItemBase>();

            menu.Add(new CommandItem
            {
                DisplayName = "Обновить каталог осциллограмм",
                Command = UpdateCatalogCommand,
                BelbenoGlyph = 'G',
            });

            return menu;
        }
    }
}
