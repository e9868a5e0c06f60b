/*
 * View model for a document tab that lists COMTRADE oscillograms in a side catalog and plots the
 * one the user opens. OnInitialize creates the catalog side screen and passes this document to it
 * through SetOwner. The first polling activation loads the catalog, and OnCatalogLoaded then shows
 * the panel and clears IsBusy. Opening an item downloads its files into a local folder, picks the
 * .cff file or the .cfg/.dat pair, parses it into Channels and hides the panel. IsCatalogLoaded
 * and CurrentOscillogram together drive IsCatalogHintVisible, and the zoom calls go to the view
 * captured in OnViewLoaded.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Chart.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Chart.Documents.Oscillogram
{
    /// <summary>
    /// The NonShared creation policy gives each import of IOscillogram its own instance, so every
    /// tab keeps separate channels and its own catalog side screen.
    /// </summary>
    [RegularDocument(IconKey = "|TabOscillogram", FactoryId = 412, DocumentType = typeof(IOscillogram), FactoryName = "Осцилограммы COMTRADE")]
    [Export(typeof(IOscillogram))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OscillogramViewModel : Document, IOscillogram
    {
        private readonly IInfrastructure _infr;
        private readonly IOikDataApi _api;
        /// <summary>
        /// Set only in OnViewLoaded; it stays null until then, or if the view is not an
        /// IOscillogramView, and ZoomIn and ZoomOut then do nothing.
        /// </summary>
        private IOscillogramView _view;
        private SideScreenItem _catalogScreen;
        /// <summary>
        /// The load paths call this without a null check, so OnInitialize must have found the
        /// catalog before polling activation or UpdateCatalogCommand runs.
        /// </summary>
        private IOscillogramCatalog _catalogDocument;

        private OscillogramItem _currentOscillogram;
        private Size _zoom;
        private bool _isBusy;
        private bool _isCatalogLoaded;
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.RefreshAfterStart;
        
        /// <summary>
        /// Cleared only after the file is found and parsed, so a missing or unparsable file leaves
        /// the previous channels on screen.
        /// </summary>
        public IObservableCollection<ComtradeChannel> Channels { get; } = new BindableCollection<ComtradeChannel>();

        public SideScreen SideScreen { get; }

        public OscillogramItem CurrentOscillogram
        {
            get => _currentOscillogram;
            private set
            {
                // The static Equals also handles null on either side, so clearing or first setting
                // the value works.
                if (Equals(_currentOscillogram, value)) return;
                _currentOscillogram = value;
                // IsCatalogHintVisible is derived from this value, so its change is raised as
                // well.
                OnPropertyChanged(nameof(IsCatalogHintVisible));
                OnPropertyChanged(nameof(CurrentOscillogram));
            }
        }

        public Size Zoom
        {
            get => _zoom;
            set
            {
                if (Size.Equals(_zoom, value)) return;
                _zoom = value;
                OnPropertyChanged(nameof(Zoom));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public bool IsCatalogLoaded
        {
            get => _isCatalogLoaded;
            private set
            {
                if (_isCatalogLoaded == value) return;
                _isCatalogLoaded = value;
                OnPropertyChanged(nameof(IsCatalogHintVisible));
                OnPropertyChanged(nameof(IsCatalogLoaded));
            }
        }

        /// <summary>
        /// For example, after OnCatalogLoaded with nothing opened this is true; once
        /// OpenOscillogram sets CurrentOscillogram it becomes false.
        /// </summary>
        public bool IsCatalogHintVisible => IsCatalogLoaded && CurrentOscillogram is null;

        public ICommand UpdateCatalogCommand { get; }

        [ImportingConstructor]
        public OscillogramViewModel(IOikDataApi api, IInfrastructure infr)
        {
            _api = api;
            _infr = infr;
            DisplayName = "Осциллограммы";
            // Going through the setter gives an initial 1×1 scale and raises PropertyChanged.
            Zoom = new Size(1, 1);
            SideScreen = new SideScreen { Parent = this };
            // The command parameter is ignored, and each execution reloads the whole catalog.
            UpdateCatalogCommand = new RelayCommand(_ => UpdateCatalog());
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _catalogScreen = SideScreen.AddItem(VarKeys.OscillogramCatalog);
            // If AddItem returns null or the document is not an IOscillogramCatalog, the field
            // stays null.
            _catalogDocument = _catalogScreen?.GetDocument() as IOscillogramCatalog;
            // SetOwner gives the catalog its way back to this document for OnCatalogLoaded,
            // OpenOscillogram and DownloadOscillogram.
            _catalogDocument?.SetOwner(this);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _view = view as IOscillogramView;
        }

        /// <summary>
        /// Only the first activation loads the catalog; IsBusy stays set until the catalog calls
        /// OnCatalogLoaded, not until LoadCatalog's task ends, and is cleared when loading fails.
        /// </summary>
        protected override async void OnPollingActivated(bool isFirst)
        {
            if (isFirst)
            {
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
        }

        /// <summary>
        /// Callback for the catalog: it reveals the catalog panel, enables the hint and clears the
        /// IsBusy flag set by OnPollingActivated or UpdateCatalog.
        /// </summary>
        public void OnCatalogLoaded()
        {
            SideScreen.ShowPanel(_catalogScreen);
            IsCatalogLoaded = true;
            IsBusy = false;
        }

        /// <summary>
        /// Unlike the first activation, this clears IsBusy itself once LoadCatalog's task ends
        /// instead of waiting for OnCatalogLoaded.
        /// </summary>
        private async void UpdateCatalog()
        {
            IsBusy = true;
            await _catalogDocument.LoadCatalog();
            SideScreen.ShowPanel(_catalogScreen);
            IsBusy = false;
        }

        /// <summary>
        /// Works on the open oscillogram; while none is open, the overload returns at its null
        /// check without doing anything.
        /// </summary>
        public async void DownloadOscillogram()
        {
            await DownloadOscillogram(CurrentOscillogram);
        }


        public async Task DownloadOscillogram(OscillogramItem oscillogram)
        {
            if (oscillogram is null) return;

            // A false result ends the download with no message shown.
            if (!_infr.TryGetFolderPath(out string oscillogramPath)) return;

            // The toast reflects only the boolean result of the API call.
            if (await _api.DownloadComtradeFile(oscillogram.FullName, oscillogramPath, PreferApi.Automatically))
                ShowToast("Файлы осцилограммы успешно скачаны");
            else
                ShowToastError("Ошибка скачивания файлов осциллограммы");
        }

        public void ToggleCatalog()
        {
            SideScreen.TogglePanel(_catalogScreen);
        }

        /// <summary>
        /// For example, with a local folder "Osc" and an item whose FullNameWithoutExtension is
        /// "rec01", the files are downloaded to "Osc", and the code then tries "Osc/rec01.cff" and
        /// after that "Osc/rec01.cfg".
        /// </summary>
        public async Task OpenOscillogram(OscillogramItem oscillogram)
        {
            IsBusy = true;
            try
            {
                var oscillogramPath = _infr.EnsureOscillogramsPath();
                // The download result is not checked here; whether the files arrived is decided
                // later by FindComtradeFile.
                await _api.DownloadComtradeFile(oscillogram.FullName, oscillogramPath, PreferApi.Automatically);
                // This overload reports its own errors, so the title, CurrentOscillogram and
                // hidden panel still update when no file could be opened. The catch below only
                // receives errors from the path and download steps.
                OpenOscillogram(System.IO.Path.Combine(oscillogramPath, oscillogram.FullNameWithoutExtension));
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
                // Cleared on every path, including after a toast for an error.
                IsBusy = false;
            }
        }



        private void OpenOscillogram(string path)
        {
            try
            {
                string fileToOpen = FindComtradeFile(path);

                var parser = new ComtradeParser();
                var parseResult = parser.Parse(fileToOpen);

                Channels.Clear();

                foreach (var channelData in parseResult.Channels)
                {
                    // Every data point is copied into a new PlotInfo list, so the channel does not
                    // refer to the parser's point objects.
                    var shapeElement = new ComtradeChannel
                    {
                        Name = channelData.Name,
                        IsDigital = channelData.IsDigital,
                        DataSource = channelData.DataPoints.Select(p => new PlotInfo
                            { TimePoint = p.TimePoint, Value = p.Value }).ToList()
                    };

                    Channels.Add(shapeElement);

                    // Only analog channels get Y-axis bounds, computed with argument 2 after the
                    // channel is added to the collection; digital channels skip this.
                    if (!shapeElement.IsDigital)
                        shapeElement.CalculateYAxisBounds(2);
                }
            }
            catch (Exception e)
            {
                // This also catches the FileNotFoundException from FindComtradeFile and shows its
                // path in the toast.
                ShowToastError($"Ошибка загрузки осциллограммы: {e.Message}");
            }
        }


        /// <summary>
        /// Находит файл COMTRADE используя приоритет формата
        /// </summary>
        private string FindComtradeFile(string filePathWithoutExtension)
        {
            // For the base "rec01": if rec01.cff exists it wins even when a .cfg exists. Otherwise
            // rec01.cfg is returned only if rec01.dat also exists. A .cfg without its .dat, or no
            // files at all, throws FileNotFoundException.
            const string cffExtension = ".cff";
            const string cfgExtension = ".cfg";
            const string datExtension = ".dat";

            // Приоритет 1: .cff
            var cffFile = filePathWithoutExtension + cffExtension;
            if (System.IO.File.Exists(cffFile))
                return cffFile;

            // Приоритет 2: .cfg + .dat
            var cfgFile = filePathWithoutExtension + cfgExtension;
            if (System.IO.File.Exists(cfgFile))
            {
                var datFile = filePathWithoutExtension + datExtension;
                if (System.IO.File.Exists(datFile))
                    return cfgFile;

                throw new System.IO.FileNotFoundException($"DAT файл не найден: {datFile}");
            }

            throw new System.IO.FileNotFoundException($"COMTRADE файлы не найдены по пути: {filePathWithoutExtension}.*");
        }

        public void ZoomIn()
        {
            // Only widens the view; the Zoom property is not changed.
            _view?.IncWidth();
        }

        public void ZoomOut()
        {
            _view?.DecWidth();
        }

        protected override ICustomTools CreateToolsForExportToWorkspaceBar()
        {
            return new OscillogramTools(this);
        }
        
        public override System.Collections.Generic.IList<AppBaseNs.UiBlocks.ContextMenuNs.ItemBase> CollectToolMenu()
        {
            // The menu has a single entry, which runs UpdateCatalogCommand.
            var baseItems = new System.Collections.Generic.List<AppBaseNs.UiBlocks.ContextMenuNs.ItemBase>();
            
            baseItems.Add(new AppBaseNs.UiBlocks.ContextMenuNs.CommandItem
            {
                DisplayName = "Обновить каталог осциллограмм",
                Command = UpdateCatalogCommand,
                BelbenoGlyph = 'G'
            });

            return baseItems;
        }

    }
}
