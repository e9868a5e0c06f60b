// Stand-in for Caliburn.Micro's WPF platform provider (Caliburn.Micro.Platform), in the maker's
// Belbeno.Caliburn. Runs work on the WPF dispatcher and closes views for Screen.TryCloseAsync.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

[assembly: System.Windows.Markup.XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: System.Windows.Markup.XmlnsPrefix("http://www.caliburnproject.org", "cal")]

namespace Caliburn.Micro
{
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher _dispatcher;

        public XamlPlatformProvider()
        {
            _dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        public virtual bool InDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public virtual bool PropertyChangeNotificationsOnUIThread => true;

        public virtual void BeginOnUIThread(System.Action action) => _dispatcher.BeginInvoke(action);

        public virtual Task OnUIThreadAsync(Func<Task> action)
        {
            if (_dispatcher.CheckAccess()) return action();
            return _dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        public virtual void OnUIThread(System.Action action)
        {
            if (_dispatcher.CheckAccess()) action();
            else _dispatcher.Invoke(action);
        }

        public virtual object GetFirstNonGeneratedView(object view) => View.GetFirstNonGeneratedView(view);

        public virtual void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (view is FrameworkElement element) View.ExecuteOnLoad(element, (s, e) => handler(s));
        }

        public virtual void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (view is FrameworkElement element)
            {
                EventHandler onLayoutUpdated = null;
                onLayoutUpdated = (s, e) =>
                {
                    element.LayoutUpdated -= onLayoutUpdated;
                    handler(element);
                };
                element.LayoutUpdated += onLayoutUpdated;
            }
        }

        /// <summary>
        /// The close action for a view model: its conductor closes it, else the first view with a
        /// Close method (a window, setting DialogResult first) or an IsOpen property (a popup).
        /// </summary>
        public virtual System.Action GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            if (viewModel is IChild child && child.Parent is IConductor conductor)
            {
                return () => conductor.CloseItemAsync(viewModel);
            }

            foreach (var contextualView in views)
            {
                var viewType = contextualView.GetType();
                var closeMethod = viewType.GetMethod("Close", Type.EmptyTypes);
                if (closeMethod != null)
                {
                    return () =>
                    {
                        if (dialogResult.HasValue && contextualView is Window window)
                        {
                            try
                            {
                                // Setting DialogResult closes a window shown as a dialog; any
                                // other window refuses it and is closed below.
                                window.DialogResult = dialogResult;
                                return;
                            }
                            catch (InvalidOperationException)
                            {
                            }
                        }
                        closeMethod.Invoke(contextualView, null);
                    };
                }

                var isOpenProperty = viewType.GetProperty("IsOpen");
                if (isOpenProperty != null)
                {
                    return () => isOpenProperty.SetValue(contextualView, false, null);
                }
            }

            return () => LogManager.GetLog(typeof(Screen)).Info("TryClose requires a parent IConductor or a view with a Close method or IsOpen property.");
        }

        /// <summary>
        /// The returned function ignores its CancellationToken and completes at once, without
        /// awaiting the conductor's CloseItemAsync. Caliburn.Micro's asynchronous close action
        /// passes the token on and completes when the close does.
        /// </summary>
        Func<CancellationToken, Task> IPlatformProvider.GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            var close = GetViewCloseAction(viewModel, views ?? Array.Empty<object>(), dialogResult);
            return _ =>
            {
                close();
                return Task.CompletedTask;
            };
        }
    }
}
