using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using AppBaseNs.Interfaces;
using Caliburn.Micro;

namespace AppBaseNs.InfrastructureNs
{
    /// <summary>
    /// The start of the desktop client: created by App.xaml's resources, it sets up the runtime
    /// (ConfigureRuntime), composes the parts (MEF) of the assemblies the application selects
    /// (SelectAssemblies2: the app base, Tin.Core, the Tm library and the modules), answers
    /// Caliburn's IoC from that container, and on Startup hands the command line to the
    /// infrastructure the application creates (CreateAppInfractructure), which logs in and shows
    /// the main window.
    /// </summary>
    public abstract class Bootstrapper : BootstrapperBase
    {
        private static CompositionContainer _container;
        private Infrastructure _infrastructure;

        protected Bootstrapper()
        {
            Watch = Stopwatch.StartNew();
            Initialize();
        }

        /// <summary>Time since the start, until the application is loaded (then null).</summary>
        public Stopwatch Watch { get; private set; }

        /// <summary>The last left mouse press in the application's windows, and whether it closed a popup.</summary>
        public static MouseLeftButtonDownEventInfo LastMouseLeftButtonDownEventInfo { get; } = new MouseLeftButtonDownEventInfo();

        /// <summary>Adds an instance to the container under the contract T (for instances made outside MEF).</summary>
        public static void AddToIoc<T>(T instance)
        {
            var batch = new CompositionBatch();
            batch.AddExportedValue(instance);
            _container.Compose(batch);
        }

        /// <summary>Adds an instance under the contract of the given type (a module's instances for IoC).</summary>
        public static void AddToIoc(Type contractType, object instance)
        {
            var contract = AttributedModelServices.GetContractName(contractType);
            var metadata = new Dictionary<string, object>
            {
                [CompositionConstants.ExportTypeIdentityMetadataName] = AttributedModelServices.GetTypeIdentity(contractType),
            };
            var batch = new CompositionBatch();
            batch.AddExport(new Export(contract, metadata, () => instance));
            _container.Compose(batch);
        }

        /// <summary>Global set-up before composition: encodings, native library, conventions, styles.</summary>
        protected virtual void ConfigureRuntime()
        {
            // A model that names its view (OverrideViewType, or a [ViewType] for the view context)
            // gets that view instead of the one named like the model; a view it has is reused.
            var locateForModel = ViewLocator.LocateForModel;
            ViewLocator.LocateForModel = (model, displayLocation, context) =>
            {
                var assistant = model as IViewLocatorAssistant;
                var viewContext = context == null || context == View.DefaultContext ? assistant?.ViewContext : context;
                var viewType = assistant is { Enabled: true } ? assistant.ViewType : null;
                viewType ??= model?.GetType().GetCustomAttributes<ViewTypeAttribute>(true)
                                  .FirstOrDefault(attribute => attribute.IdentityTest(viewContext))?.ViewType;
                if (viewType == null || model is IViewAware aware && aware.GetView(context ?? View.DefaultContext) is UIElement and not Window)
                    return locateForModel(model, displayLocation, context);
                return ViewLocator.GetOrCreateViewType(viewType);
            };
        }

        /// <summary>The assemblies whose parts are composed.</summary>
        protected abstract IEnumerable<Assembly> SelectAssemblies2();

        protected abstract Infrastructure CreateAppInfractructure();

        protected override IEnumerable<Assembly> SelectAssemblies() => SelectAssemblies2().Distinct();

        protected override void Configure()
        {
            // TryClose also closes the RadWindow views (AppBaseNs.Windows.MyXamlPlatformProvider).
            PlatformProvider.Current = new AppBaseNs.Windows.MyXamlPlatformProvider();
            ConfigureRuntime();

            var catalog = new AggregateCatalog(AssemblySource.Instance.Select(assembly => new AssemblyCatalog(assembly)));
            _container = new CompositionContainer(catalog, CompositionOptions.DisableSilentRejection);

            _infrastructure = CreateAppInfractructure();

            var batch = new CompositionBatch();
            batch.AddExportedValue<IWindowManager>(new WindowManager());
            batch.AddExportedValue<IEventAggregator>(new EventAggregator());
            batch.AddExportedValue(_container);
            batch.AddExportedValue(_infrastructure);
            _container.Compose(batch);
        }

        protected override object GetInstance(Type service, string key)
        {
            var contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(service) : key;
            var exports = _container.GetExportedValues<object>(contract).ToArray();
            if (exports.Length > 0) return exports[0];
            throw new InvalidOperationException($"Could not locate any instances of contract {contract}.");
        }

        protected override IEnumerable<object> GetAllInstances(Type service) =>
            _container.GetExportedValues<object>(AttributedModelServices.GetContractName(service));

        protected override void BuildUp(object instance) => _container.SatisfyImportsOnce(instance);

        /// <summary>Reads the command line, then the infrastructure logs in and opens the main window.</summary>
        protected override async void OnStartup(object sender, StartupEventArgs e)
        {
            var loadingContext = new AppLoadingContext(this);
            loadingContext.ProceedCommandLineArgs(e.Args);
            await _infrastructure.StartAsync(loadingContext);
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            _container?.Dispose();
        }

        /// <summary>Called once the main window is up (when the loading context is disposed).</summary>
        public void OnAppLoaded()
        {
            Watch?.Stop();
            Watch = null;
        }
    }

    /// <summary>
    /// The last left press in the application's windows: its time and source, and whether it came
    /// while a popup was losing the keyboard focus (the press that closes a popup should not also
    /// open it again).
    /// </summary>
    public class MouseLeftButtonDownEventInfo
    {
        private int _popupLostFocusTimestamp = int.MinValue;
        private bool _isPopupFocused;

        public int Timestamp { get; private set; }

        public object OriginalSource { get; private set; }

        public bool InPopupClosing { get; private set; }

        public void OnPopupGotFocus() => _isPopupFocused = true;

        public void OnPopupLostFocus()
        {
            _isPopupFocused = false;
            _popupLostFocusTimestamp = Environment.TickCount;
        }

        public void Apply(int timestamp, object originalSource)
        {
            Timestamp = timestamp;
            OriginalSource = originalSource;
            InPopupClosing = _isPopupFocused || unchecked(Environment.TickCount - _popupLostFocusTimestamp) < PopupClosingMilliseconds;
        }

        /// <summary>A press this soon after a popup lost the focus is the one that closed it.</summary>
        private const int PopupClosingMilliseconds = 500;
    }
}
