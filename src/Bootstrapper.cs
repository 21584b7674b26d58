using System;
using System.IO;
using System.Linq;
using Autofac;
using LazyCache;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App
{
    /// <summary>The plugin's start: the front application creates it with its services when it loads the plugin.</summary>
    public sealed class Bootstrapper : IDisposable
    {
        private readonly IContainer _container;

        public Bootstrapper(INotificationService notificationService, IOperationService operationService, IPluginIntegrationService pluginIntegrationService)
        {
            var logPath = Path.Combine(pluginIntegrationService.GetDataStorageDirectoryPath(), "plugin.log");
            var builder = new ContainerBuilder();
            builder.RegisterInstance(notificationService).ExternallyOwned();
            builder.RegisterInstance(operationService).ExternallyOwned();
            builder.RegisterInstance(pluginIntegrationService).ExternallyOwned();
            builder.RegisterInstance(new LoggerConfiguration().WriteTo.File(logPath).CreateLogger()).As<ILogger>();
            // Each entity's last saved state stays cached, so a change long after the one before still has its difference.
            builder.Register(_ => new CachingService { DefaultCachePolicy = new CacheDefaults { DefaultCacheDurationSeconds = int.MaxValue } }).As<IAppCache>().SingleInstance();

            var handlers = typeof(Bootstrapper).Assembly.GetTypes()
                .Where(type => typeof(IEventsHandler).IsAssignableFrom(type) && type.IsDefined(typeof(PrecreationAttribute), false));
            foreach (var handler in handlers)
            {
                builder.RegisterType(handler).As<IEventsHandler>().SingleInstance().AutoActivate();
            }

            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
        }
    }
}
