// Stand-in for the front application itself (see README): it hands the plugin its services and raises
// the notifications that a caller names, with the entity read from JSON.
using System;
using System.Collections.Concurrent;
using System.Reactive.Subjects;
using System.Reflection;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api
{
    public sealed class FrontApplication : IOperationService, IPluginIntegrationService
    {
        private readonly string _dataStorageDirectoryPath;
        private readonly ConcurrentDictionary<Guid, Order> _orders = new ConcurrentDictionary<Guid, Order>();

        public FrontApplication(string dataStorageDirectoryPath)
        {
            _dataStorageDirectoryPath = dataStorageDirectoryPath;
        }

        public INotificationService NotificationService { get; } = DispatchProxy.Create<INotificationService, Streams>();

        public Order GetOrderById(Guid orderId) => _orders[orderId];

        public string GetDataStorageDirectoryPath() => _dataStorageDirectoryPath;

        /// <summary>Raises the notification named, with the entity read from the JSON given.</summary>
        public void Raise(string notification, string json)
        {
            var property = typeof(INotificationService).GetProperty(notification)
                ?? throw new ArgumentException($"Unknown notification {notification}", nameof(notification));
            var valueType = property.PropertyType.GetGenericArguments()[0];
            var changed = valueType.IsGenericType;
            var entity = JsonConvert.DeserializeObject(json, changed ? valueType.GetGenericArguments()[0] : valueType);
            if (entity is Order order)
            {
                _orders[order.Id] = order;
            }

            var stream = property.GetValue(NotificationService);
            stream.GetType().GetMethod("OnNext").Invoke(stream, new[] { changed ? Activator.CreateInstance(valueType, entity) : entity });
        }

        /// <summary>One stream per notification: a subject, made when it is first asked for.</summary>
        public class Streams : DispatchProxy
        {
            private readonly ConcurrentDictionary<string, object> _subjects = new ConcurrentDictionary<string, object>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                return _subjects.GetOrAdd(targetMethod.Name,
                    _ => Activator.CreateInstance(typeof(Subject<>).MakeGenericType(targetMethod.ReturnType.GetGenericArguments())));
            }
        }
    }
}
