/*
 * Rebuilds the event broker's monitor configuration from the database service. LoadAsync works
 * synchronously. It clears the broker and adds each monitor with the current user settings. It
 * calls Complete even when no configuration or monitor list came back.
 */
namespace AppBaseNs.IO;

public sealed class ConfigurationLoader : IDisposable
{
    internal InfrastructureNs.Infrastructure Infr { get; }


    #region Конструктор

    public ConfigurationLoader(InfrastructureNs.Infrastructure infr)
    {
        Infr = infr;
    }

    #endregion


    public Task LoadAsync()
    {
        Infr.DbService.DbReadEventBrokerConfiguration(out var dto);
        var broker = Infr.TmEventBrokerInternal;
        broker.ClearConfiguration();
        if (dto?.Monitors != null)
        {
            var userSettings = Infr.DataContext.GetUserSettings();
            foreach (var item in dto.Monitors)
                broker.AddMonitor(item, userSettings);
        }

        broker.Complete();
        return Task.CompletedTask;
    }

    #region IDisposable support

    public void Dispose()
    {
    }

    #endregion
}
