// Stand-in for the in-house chassis: the service host. Reads appsettings.json (and environment
// variables), initializes the factory, runs the memory starters, starts the registered services and
// stops them on Ctrl+C or SIGTERM.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.MemoryStorage;
using Microsoft.Extensions.Configuration;

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    public static class ServiceProgram
    {
        public static async Task Main<T>(DependencyFactoryBase<T> factory)
            where T : DependencyFactoryBase<T>, new()
        {
            var settingsFile = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            var configuration = new ConfigurationBuilder()
                .AddJsonFile(settingsFile, optional: true, reloadOnChange: false)
                .AddEnvironmentVariables()
                .Build();
            if (File.Exists(settingsFile))
            {
                Logger.Info("Settings read from " + settingsFile);
            }
            else
            {
                Logger.Warn("No settings file " + settingsFile + ", using environment variables only");
            }

            factory.Initialize(configuration);

            foreach (var starter in factory.ResolveAll<IMemoryEntityStarter>())
            {
                starter.Start();
            }

            var stopped = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.TrySetResult(true);
            };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                stopped.TrySetResult(true);
            }))
            using (var cancellation = new CancellationTokenSource())
            {
                var services = factory.ServiceTypes.Select(t => (HostedServiceBase)factory.Resolve(t)).ToList();
                foreach (var service in services)
                {
                    await service.StartAsync(cancellation.Token);
                    Logger.Info(service.GetType().Name + " started");
                }

                await stopped.Task;
                Logger.Info("Stopping");
                cancellation.Cancel();

                foreach (var service in services)
                {
                    await service.StopAsync(CancellationToken.None);
                    service.Dispose();
                }

                Logger.Info("Stopped");
            }
        }
    }
}
