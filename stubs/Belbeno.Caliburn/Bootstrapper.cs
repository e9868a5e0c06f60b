// Stand-in for Caliburn.Micro's WPF BootstrapperBase and WindowManager (in the maker's
// Belbeno.Caliburn): starts the runtime (platform provider, assemblies, IoC hooks) and shows the
// root view model in a window, asking the model before the window closes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
        Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        public virtual async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = await CreateWindowAsync(rootModel, true, context, settings);
            return window.ShowDialog();
        }

        public virtual async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = await CreateWindowAsync(rootModel, false, context, settings);
            window.Show();
        }

        /// <summary>
        /// The view of the model in a window (the view itself when it is one), bound to the model,
        /// titled by IHaveDisplayName, activated with it and deactivated when it closes.
        /// </summary>
        protected virtual async Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            var window = view as Window;
            if (window == null)
            {
                // The wrapper is marked generated, so the model's view (OnViewLoaded, OnViewAttached)
                // is the one located; the window stays the view that TryClose closes.
                window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
                View.SetIsGenerated(window, true);
            }
            ViewModelBinder.Bind(rootModel, window, context);

            if (rootModel is IHaveDisplayName haveDisplayName && window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
            {
                window.Title = haveDisplayName.DisplayName;
            }

            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (owner != null && !ReferenceEquals(owner, window)) window.Owner = owner;

            if (settings != null)
            {
                foreach (var pair in settings)
                {
                    window.GetType().GetProperty(pair.Key)?.SetValue(window, pair.Value, null);
                }
            }

            if (rootModel is IActivate activate)
            {
                await activate.ActivateAsync();
            }

            if (rootModel is IGuardClose guard)
            {
                // The model is asked first; when it answers later the close waits and runs again.
                var actuallyClosing = false;
                window.Closing += async (s, e) =>
                {
                    if (e.Cancel || actuallyClosing) return;
                    var canClose = guard.CanCloseAsync();
                    if (canClose.IsCompleted)
                    {
                        e.Cancel = !canClose.Result;
                        return;
                    }
                    e.Cancel = true;
                    if (!await canClose) return;
                    actuallyClosing = true;
                    window.Close();
                };
            }

            if (rootModel is IDeactivate deactivate)
            {
                window.Closed += async (s, e) => await deactivate.DeactivateAsync(true);
            }

            return window;
        }
    }

    public abstract class BootstrapperBase
    {
        private bool _isInitialized;

        public void Initialize()
        {
            if (_isInitialized) return;
            _isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            StartRuntime();

            var application = Application.Current;
            if (application != null)
            {
                application.Startup += OnStartup;
                application.Exit += OnExit;
            }
        }

        protected virtual void StartRuntime()
        {
            AssemblySource.Instance.Clear();
            foreach (var assembly in SelectAssemblies()) AssemblySource.Instance.Add(assembly);

            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        protected virtual void Configure() { }

        protected virtual IEnumerable<Assembly> SelectAssemblies() => new[] { GetType().Assembly };

        protected virtual object GetInstance(Type service, string key) => Activator.CreateInstance(service);

        protected virtual IEnumerable<object> GetAllInstances(Type service) => new[] { Activator.CreateInstance(service) };

        protected virtual void BuildUp(object instance) { }

        protected virtual void OnStartup(object sender, StartupEventArgs e) { }

        protected virtual void OnExit(object sender, EventArgs e) { }
    }
}
