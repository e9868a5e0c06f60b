/*
 * Configures and runs the generic host with the connection service and one hosted engine per
 * template, exiting with -1 before the host is built if no template loads.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Belbeno.Oik.ReportGenerator;

public class Program
{
    public static void Main(string[] args)
    {
        AppContext.SetSwitch("System.Drawing.EnableUnixSupport", true);
        Host.CreateDefaultBuilder(args)
            .ConfigureServices((_, services) =>
            {
                services.AddSingleton<TmService>();
                // Resolving the existing singleton keeps one TmService instance for both roles;
                // registered before the engines, it is started first, so its connection is open
                // when they begin.
                services.AddSingleton<IHostedService>(provider => provider.GetRequiredService<TmService>());

                if (!services.AddEngines())
                    Environment.Exit(-1);
            })
            .ConfigureLogging(builder =>
            {
                builder.SetMinimumLevel(LogLevel.Warning);
            })
            .Build()
            .Run();
    }
}
