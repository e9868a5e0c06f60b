using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// A Caliburn.Micro.Core 5 screen with the synchronous lifecycle the app base's screens are
    /// written against: OnInitialize, OnActivate, OnDeactivate(close), CanClose(callback),
    /// TryClose and Activate/Deactivate, each bridged from Core 5's asynchronous lifecycle.
    /// </summary>
    public abstract class SyncScreen : Screen
    {
        protected override Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            OnInitialize();
            return Task.CompletedTask;
        }

        protected virtual void OnInitialize() { }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            OnActivate();
            return Task.CompletedTask;
        }

        protected virtual void OnActivate() { }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            OnDeactivate(close);
            return Task.CompletedTask;
        }

        protected virtual void OnDeactivate(bool close) { }

        public override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            var result = new TaskCompletionSource<bool>();
            CanClose(canClose => result.TrySetResult(canClose));
            return result.Task;
        }

        /// <summary>Answers through the callback whether the screen may close; by default it may.</summary>
        public virtual void CanClose(Action<bool> callback) => callback(true);

        public virtual void TryClose(bool? dialogResult = null) => _ = TryCloseAsync(dialogResult);

        public void Activate() => _ = ((IActivate)this).ActivateAsync();

        public void Deactivate(bool close) => _ = ((IDeactivate)this).DeactivateAsync(close);

        /// <summary>
        /// Sets the field and raises PropertyChanged when the value differs; true when it changed
        /// (the screens' form of ModelBase.SetPropertyValue).
        /// </summary>
        protected bool SetPropertyValue<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            NotifyOfPropertyChange(propertyName);
            return true;
        }

        /// <summary>The screens' form of ModelBase.OnPropertyChanged: raises PropertyChanged for the property.</summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => NotifyOfPropertyChange(propertyName);

        protected void OnPropertyChanged<TProperty>(Expression<Func<TProperty>> property) => NotifyOfPropertyChange(property);
    }
}
