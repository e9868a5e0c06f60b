using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// The synchronous Activate/Deactivate/CanClose the app base calls on documents and screens
    /// through their interfaces, over Caliburn.Micro.Core 5's asynchronous members (as SyncScreen
    /// does for its own subclasses).
    /// </summary>
    public static class SyncLifecycleExtensions
    {
        public static void Activate(this IActivate item) => _ = item.ActivateAsync();

        public static void Deactivate(this IDeactivate item, bool close) => _ = item.DeactivateAsync(close);

        public static void CanClose(this IGuardClose item, Action<bool> callback) => _ = CanCloseCoreAsync(item, callback);

        private static async Task CanCloseCoreAsync(IGuardClose item, Action<bool> callback) => callback(await item.CanCloseAsync());
    }
}
