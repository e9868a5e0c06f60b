/*
 * Hosts the logger as a background service with shared singletons and logging limited to warnings
 * and above.
 */
using Belbeno.Oik.Logger.Services;
using Belbeno.Oik.Logger.Workers;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Belbeno.Oik.Logger;

public class Program
{
    public static void Main(string[] args)
    {
        Host.CreateDefaultBuilder(args)
            .ConfigureServices((_, services) =>
            {
                services.AddSingleton<Config>();
                services.AddSingleton<DbService>();

                // The hosted service is resolved from the TmWorker registration, so the host runs
                // the same instance the container hands out. The same Config instance reaches both
                // the worker and DbService.
                services.AddSingleton<TmWorker>();
                services.AddSingleton<IHostedService>(provider => provider.GetRequiredService<TmWorker>());
            })
            .ConfigureLogging(builder =>
            {
                builder.SetMinimumLevel(LogLevel.Warning);
            })
            .Build()
            .Run();
    }
}
