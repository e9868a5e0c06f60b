/*
 * Builds and runs a generic host in which every service is a singleton. Each of the four workers
 * is registered once as itself and once as a hosted service that resolves that same instance. The
 * host therefore runs the same object that other services receive by injection.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Belbeno.Oik.Topology.Services;
using Belbeno.Oik.Topology.Workers;
using Belbeno.Oik.Topology.Interfaces;

namespace Belbeno.Oik.Topology;

public class Program
{
    public static void Main(string[] args)
    {
        Host.CreateDefaultBuilder(args)
            .ConfigureServices((_, services) =>
            {
                services.AddSingleton<Config>();
                services.AddSingleton<DbService>();

                services.AddSingleton<IMqService, MqTmService>();

                // служба соединения со шлюзом и обработки полученных телеизмерений
                services.AddSingleton<TmWorker>();
                // Resolving the registered singleton, instead of letting the host build a second
                // instance, keeps one TmWorker shared by the host and CimWorker. The host starts
                // hosted services in the order they are registered here.
                services.AddSingleton<IHostedService>(provider => provider.GetRequiredService<TmWorker>());

                // служба чтения модели из БД
                services.AddSingleton<CimWorker>();
                services.AddSingleton<IHostedService>(provider => provider.GetRequiredService<CimWorker>());

                // служба вычисления топологии
                services.AddSingleton<TopologyCalculator>();
                services.AddSingleton<IHostedService>(provider => provider.GetRequiredService<TopologyCalculator>());

                // обработчик команд
                services.AddSingleton<RpcHandler>();
                services.AddSingleton<IHostedService>(provider => provider.GetRequiredService<RpcHandler>());
            })
            .Build()
            .Run();
    }
}
