/*
 * Bridges each asynchronous Caliburn.Micro.Core 5 lifecycle member to a synchronous virtual for
 * the two conductor kinds. Core 5 calls an async override, which calls the synchronous virtual and
 * returns a completed task. Unless it is overridden, the synchronous virtual starts the base
 * class's async member and drops that task, so the work may finish after the call returns. A
 * subclass that overrides a synchronous member without calling base replaces the conductor's own
 * handling of that step. CanCloseAsync is the one bridge that waits: its task completes only when
 * CanClose invokes the callback.
 */
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// A Caliburn.Micro.Core 5 conductor of one active item with the synchronous lifecycle of
    /// SyncScreen and the synchronous ActivateItem/DeactivateItem/ChangeActiveItem the app base's
    /// conductors override, each bridged to Core 5's asynchronous member.
    /// </summary>
    public class SyncConductor<T> : Conductor<T> where T : class
    {
        /// <summary>
        /// Whatever OnInitialize does runs before this returns; anything it starts without waiting
        /// is not awaited by Core 5.
        /// </summary>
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

        /// <summary>Activates the active item, as the conductor does (overrides call the base).</summary>
        protected virtual void OnActivate() => _ = base.OnActivateAsync(default);

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            OnDeactivate(close);
            return Task.CompletedTask;
        }

        /// <summary>Deactivates (on close, closes) the active item, as the conductor does.</summary>
        protected virtual void OnDeactivate(bool close) => _ = base.OnDeactivateAsync(close, default);

        public override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            // The TaskCompletionSource turns the callback into the task Core 5 awaits.
            // TrySetResult lets a second callback call pass without throwing, so the first answer
            // wins. If CanClose never calls back, the task never completes.
            var result = new TaskCompletionSource<bool>();
            CanClose(canClose => result.TrySetResult(canClose));
            return result.Task;
        }

        public virtual void CanClose(Action<bool> callback) => _ = CanCloseCoreAsync(callback);

        /// <summary>
        /// Calls the base conductor's CanCloseAsync, not this class's override, so the default
        /// CanClose does not loop back through the TaskCompletionSource bridge.
        /// </summary>
        private async Task CanCloseCoreAsync(Action<bool> callback) => callback(await base.CanCloseAsync());

        public virtual void TryClose(bool? dialogResult = null) => _ = TryCloseAsync(dialogResult);

        /// <summary>
        /// Goes through the interface so that Core 5's ActivateAsync runs and calls back into
        /// OnActivateAsync and so into OnActivate; the task is not awaited.
        /// </summary>
        public void Activate() => _ = ((IActivate)this).ActivateAsync();

        public void Deactivate(bool close) => _ = ((IDeactivate)this).DeactivateAsync(close);

        public override Task ActivateItemAsync(T item, CancellationToken cancellationToken = default)
        {
            ActivateItem(item);
            return Task.CompletedTask;
        }

        /// <summary>
        /// An override that calls base still gets Core 5's activation, but the completed task from
        /// ActivateItemAsync does not show whether that work has finished.
        /// </summary>
        public virtual void ActivateItem(T item) => _ = base.ActivateItemAsync(item);

        public override Task DeactivateItemAsync(T item, bool close, CancellationToken cancellationToken = default)
        {
            DeactivateItem(item, close);
            return Task.CompletedTask;
        }

        public virtual void DeactivateItem(T item, bool close) => _ = base.DeactivateItemAsync(item, close);

        protected override Task ChangeActiveItemAsync(T newItem, bool closePrevious, CancellationToken cancellationToken)
        {
            ChangeActiveItem(newItem, closePrevious);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The base conductor calls this when the active item changes; with closePrevious, the
        /// previous item is closed rather than only deactivated.
        /// </summary>
        protected virtual void ChangeActiveItem(T newItem, bool closePrevious) => _ = base.ChangeActiveItemAsync(newItem, closePrevious, default);
    }

    /// <summary>
    /// A Caliburn.Micro.Core 5 conductor of many items all active at once, with the synchronous
    /// lifecycle and ActivateItem/DeactivateItem the app base's containers override.
    /// </summary>
    public class SyncAllActiveConductor<T> : Conductor<T>.Collection.AllActive where T : class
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

        /// <summary>
        /// Unlike SyncConductor's, these empty defaults do not call the base conductor's
        /// OnActivateAsync or OnDeactivateAsync, so none of it runs unless a subclass adds it.
        /// </summary>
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

        public virtual void CanClose(Action<bool> callback) => _ = CanCloseCoreAsync(callback);

        private async Task CanCloseCoreAsync(Action<bool> callback) => callback(await base.CanCloseAsync());

        public virtual void TryClose(bool? dialogResult = null) => _ = TryCloseAsync(dialogResult);

        public void Activate() => _ = ((IActivate)this).ActivateAsync();

        public void Deactivate(bool close) => _ = ((IDeactivate)this).DeactivateAsync(close);

        public override Task ActivateItemAsync(T item, CancellationToken cancellationToken = default)
        {
            ActivateItem(item);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The same bridge as SyncConductor.ActivateItem: the base call starts and its task is
        /// dropped.
        /// </summary>
        public virtual void ActivateItem(T item) => _ = base.ActivateItemAsync(item);

        public override Task DeactivateItemAsync(T item, bool close, CancellationToken cancellationToken = default)
        {
            DeactivateItem(item, close);
            return Task.CompletedTask;
        }

        public virtual void DeactivateItem(T item, bool close) => _ = base.DeactivateItemAsync(item, close);
    }
}
