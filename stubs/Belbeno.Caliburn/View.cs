// Stand-in for Caliburn.Micro's WPF View, ViewLocator, ViewModelBinder and AssemblySource (in the
// maker's Belbeno.Caliburn): View.Model puts the located and bound view of a view model into a
// content host.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Caliburn.Micro
{
    /// <summary>The assemblies searched for views.</summary>
    public static class AssemblySource
    {
        public static readonly ObservableCollection<Assembly> Instance = new ObservableCollection<Assembly>();

        public static Func<string, Type> FindTypeByNames = name =>
            Instance.Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
    }

    public static class View
    {
        public static readonly object DefaultContext = new object();

        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static readonly DependencyProperty ContextProperty = DependencyProperty.RegisterAttached(
            "Context", typeof(object), typeof(View), new PropertyMetadata(null, OnContextChanged));

        public static readonly DependencyProperty IsGeneratedProperty = DependencyProperty.RegisterAttached(
            "IsGenerated", typeof(bool), typeof(View), new PropertyMetadata(false));

        public static readonly DependencyProperty ApplyConventionsProperty = DependencyProperty.RegisterAttached(
            "ApplyConventions", typeof(bool?), typeof(View), new PropertyMetadata(null));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);
        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);
        public static object GetContext(DependencyObject d) => d.GetValue(ContextProperty);
        public static void SetContext(DependencyObject d, object value) => d.SetValue(ContextProperty, value);
        public static bool GetIsGenerated(DependencyObject d) => (bool)d.GetValue(IsGeneratedProperty);
        public static void SetIsGenerated(DependencyObject d, bool value) => d.SetValue(IsGeneratedProperty, value);
        public static void SetApplyConventions(DependencyObject d, bool? value) => d.SetValue(ApplyConventionsProperty, value);

        /// <summary>Runs the handler when the element is loaded (at once if it already is).</summary>
        public static bool ExecuteOnLoad(FrameworkElement element, RoutedEventHandler handler)
        {
            if (element.IsLoaded)
            {
                handler(element, new RoutedEventArgs());
                return true;
            }

            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                element.Loaded -= loaded;
                handler(s, e);
            };
            element.Loaded += loaded;
            return false;
        }

        /// <summary>The view itself, or the content of a generated wrapper.</summary>
        public static object GetFirstNonGeneratedView(object view)
        {
            if (view is DependencyObject d && GetIsGenerated(d))
            {
                if (d is ContentControl cc) return cc.Content;
                if (d is ContentPresenter cp) return cp.Content;
            }
            return view;
        }

        private static void OnModelChanged(DependencyObject targetLocation, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue == args.NewValue) return;
            if (args.NewValue == null)
            {
                SetContentProperty(targetLocation, null);
                return;
            }

            var context = GetContext(targetLocation);
            var view = ViewLocator.LocateForModel(args.NewValue, targetLocation, context);
            ViewModelBinder.Bind(args.NewValue, view, context);
            SetContentProperty(targetLocation, view);
        }

        private static void OnContextChanged(DependencyObject targetLocation, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue == args.NewValue) return;
            var model = GetModel(targetLocation);
            if (model == null) return;

            var view = ViewLocator.LocateForModel(model, targetLocation, args.NewValue);
            ViewModelBinder.Bind(model, view, args.NewValue);
            SetContentProperty(targetLocation, view);
        }

        private static void SetContentProperty(object targetLocation, object view)
        {
            if (view is FrameworkElement fe && fe.Parent != null && !ReferenceEquals(fe.Parent, targetLocation))
            {
                // A view can have one parent; take it out of the old host first.
                if (fe.Parent is ContentControl oldHost) oldHost.Content = null;
            }

            switch (targetLocation)
            {
                case ContentControl cc: cc.Content = view; return;
                case ContentPresenter cp: cp.Content = view; return;
                case Decorator decorator: decorator.Child = view as UIElement; return;
            }

            var type = targetLocation.GetType();
            var contentName = type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name ?? "Content";
            type.GetProperty(contentName)?.SetValue(targetLocation, view, null);
        }
    }

    /// <summary>Finds the view of a view model: the view it already has, else a type named like it.</summary>
    public static class ViewLocator
    {
        public static Func<string, object, string> TransformName = (typeName, context) =>
        {
            var name = typeName.Replace(".ViewModels.", ".Views.");
            name = name.EndsWith("ViewModel", StringComparison.Ordinal) ? name.Substring(0, name.Length - "Model".Length) : name;
            return context == null || context == View.DefaultContext ? name : name.Substring(0, name.Length - "View".Length) + "." + context;
        };

        public static Func<Type, DependencyObject, object, Type> LocateTypeForModelType = (modelType, displayLocation, context) =>
        {
            var viewName = TransformName(modelType.FullName, context);
            return modelType.Assembly.GetType(viewName, false) ?? AssemblySource.FindTypeByNames(viewName);
        };

        public static Func<Type, UIElement> GetOrCreateViewType = viewType =>
        {
            // The view is created with Activator only, and a type that is not a UIElement throws
            // at the cast. Caliburn.Micro first asks IoC.GetAllInstances for an instance, and it
            // returns a TextBlock message for an abstract, interface or non-UIElement type.
            var view = (UIElement)Activator.CreateInstance(viewType);
            var initialize = viewType.GetMethod("InitializeComponent", BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes);
            initialize?.Invoke(view, null);
            return view;
        };

        public static Func<Type, DependencyObject, object, UIElement> LocateForModelType = (modelType, displayLocation, context) =>
        {
            var viewType = LocateTypeForModelType(modelType, displayLocation, context);
            return viewType == null
                ? new TextBlock { Text = $"Cannot find view for {modelType}." }
                : GetOrCreateViewType(viewType);
        };

        public static Func<object, DependencyObject, object, UIElement> LocateForModel = (model, displayLocation, context) =>
        {
            // A view the model already has is reused; a window is not, it may have been closed.
            if (model is IViewAware viewAware && viewAware.GetView(context ?? View.DefaultContext) is UIElement cached && cached is not Window)
            {
                return cached;
            }
            return LocateForModelType(model.GetType(), displayLocation, context);
        };
    }

    /// <summary>Joins a view to its view model: data context, action target, view attachment.</summary>
    public static class ViewModelBinder
    {
        public static bool ApplyConventionsByDefault = true;

        /// <summary>
        /// This ignores ApplyConventionsByDefault and View.ApplyConventions, and binds no x:Name
        /// elements to view model properties or methods. Caliburn.Micro applies those name
        /// conventions unless they are turned off.
        /// </summary>
        public static Action<object, DependencyObject, object> Bind = (viewModel, view, context) =>
        {
            if (view is FrameworkElement element)
            {
                Action.SetTargetWithoutContext(element, viewModel);
                element.DataContext = viewModel;
            }

            if (viewModel is IViewAware viewAware)
            {
                viewAware.AttachView(view, context ?? View.DefaultContext);
            }
        };
    }
}
