using AppBaseNs.Interfaces;
using Caliburn.Micro;

namespace AppBaseNs.UiServices
{
    /// <summary>
    /// A screen inside a document or a panel (a side screen, a float screen, a widget settings
    /// screen...): the infrastructure, its view, a view type chosen by the screen and the final
    /// dispose the owner calls when it closes.
    /// </summary>
    public abstract partial class InnerScreen : SyncScreen, IInnerScreen, IViewLocatorAssistant
    {
        private bool _isFirstActivation = true;
        private Type _viewType;

        protected IInfrastructure Infr { get; }

        protected InnerScreen() : this(IoC.Get<IInfrastructure>()) { }

        protected InnerScreen(IInfrastructure infr)
        {
            Infr = infr;
        }

        /// <summary>The view last attached.</summary>
        protected object View { get; private set; }

        protected override void OnViewAttached(object view, object context)
        {
            View = view;
            base.OnViewAttached(view, context);
        }

        /// <summary>Shows this screen with the given view type instead of the one its name gives.</summary>
        protected void OverrideViewType(Type viewType) => _viewType = viewType;

        bool IViewLocatorAssistant.Enabled => _viewType != null;
        Type IViewLocatorAssistant.ViewType => _viewType;
        object IViewLocatorAssistant.ViewContext => null;

        protected override void OnActivate()
        {
            OnActivate(_isFirstActivation);
            _isFirstActivation = false;
        }

        /// <summary>Activation; isFirst on the first one.</summary>
        protected virtual void OnActivate(bool isFirst) { }

        /// <summary>Sets the field and notifies when the value differs; true when it changed.</summary>
        protected bool SetPropertyValue<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            NotifyOfPropertyChange(propertyName);
            return true;
        }

        public virtual void RefreshView() => Refresh();

        public bool InDisposing { get; private set; }

        /// <summary>Called once when the owner closes for good.</summary>
        public void FinalDispose()
        {
            if (InDisposing) return;
            InDisposing = true;
            ReleaseManagedResources();
        }

        protected virtual void ReleaseManagedResources() { }
    }

    /// <summary>
    /// A lighter inner screen without activation: a view-aware model with the infrastructure, its
    /// view and a view type chosen by the screen (the workspace bar, the grid tools, sparklines).
    /// </summary>
    public abstract partial class InnerScreenLight : ViewAware, IViewLocatorAssistant
    {
        private Type _viewType;

        protected IInfrastructure Infr { get; }

        protected InnerScreenLight() : this(IoC.Get<IInfrastructure>()) { }

        protected InnerScreenLight(IInfrastructure infr)
        {
            Infr = infr;
        }

        protected object View { get; private set; }

        protected override void OnViewAttached(object view, object context)
        {
            View = view;
            base.OnViewAttached(view, context);
        }

        protected void OverrideViewType(Type viewType) => _viewType = viewType;

        bool IViewLocatorAssistant.Enabled => _viewType != null;
        Type IViewLocatorAssistant.ViewType => _viewType;
        object IViewLocatorAssistant.ViewContext => null;

        protected bool SetPropertyValue<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            NotifyOfPropertyChange(propertyName);
            return true;
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => NotifyOfPropertyChange(propertyName);
    }
}
