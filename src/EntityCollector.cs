/*
 * Records every change the front API reports for a range of data types. For each change it writes
 * the object's current JSON state and a JSON difference from the previous state into files under
 * the plugin's data storage folder. The constructor subscribes to each notification stream. Every
 * handler chooses an id and a file name prefix, then calls EntitySave or ObjectSave. ObjectSave
 * queues the work on one task chain, so saves happen in notification order off the callback
 * thread. The previous JSON for each type and id pair is kept in the app cache. Dispose ends all
 * subscriptions together.
 */
using System;
using System.IO;
using Autofac;
using LazyCache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.PreliminaryOrders;
using Resto.Front.Api.Data.ProductStocks;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Serilog;
using System.Reactive.Linq;
using JsonDiffPatchDotNet;

namespace Plugin.App.EventsHandlers
{
    [Precreation]
    public sealed class EntityCollector : IEventsHandler, IDisposable
    {
        /// <summary>
        /// Holds every notification subscription in one CompositeDisposable, so a single Dispose
        /// call stops all callbacks.
        /// </summary>
        private readonly IDisposable _subscription;
        private readonly INotificationService _notificationService;
        private readonly IPluginIntegrationService _pluginIntegrationService;
        private readonly ILogger _logger;
        /// <summary>
        /// Keeps the last saved JSON text for each object under the key "last json {type name}
        /// {id}". Each new state is diffed against this text.
        /// </summary>
        private readonly IAppCache _appCache;  
        /// <summary>
        /// Guards only the replacement of _lastSave, so that two notifications arriving at once
        /// cannot both chain onto the same previous task.
        /// </summary>
        private readonly object _saveLock = new object();
        /// <summary>
        /// Tail of the save chain. It starts as a completed task, so the first save runs as soon as
        /// it is queued.
        /// </summary>
        private System.Threading.Tasks.Task _lastSave = System.Threading.Tasks.Task.CompletedTask;
        /// <summary>
        /// operationService is not stored in a field. Only the kitchen order handler captures it.
        /// </summary>
        public EntityCollector(INotificationService notificationService, IPluginIntegrationService pluginIntegrationService, IOperationService operationService, ILogger logger, IAppCache appCache)
        {
            _notificationService = notificationService;
            _pluginIntegrationService = pluginIntegrationService;
            _logger = logger;
            _appCache = appCache;

            _subscription = new System.Reactive.Disposables.CompositeDisposable
            {
                _notificationService.OrderChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    // Order files are prefixed with the order revision, so file names show which
                    // revision each state and difference belong to.
                    EntitySave(item, item.Revision.ToString());
                }),
                _notificationService.KitchenOrderChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    // The base order is looked up when the notification arrives, and its revision
                    // becomes the file prefix for the kitchen order.
                    var order = operationService.GetOrderById(item.BaseOrderId);
                    EntitySave(item, $"{order.Revision}");
                }),
                _notificationService.UserChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    // User files are prefixed with the user type, not an id or revision.
                    EntitySave(item, item.Type.ToString());
                }),
                _notificationService.TerminalsGroupChanged.Subscribe(item =>
                {
                    // This stream is not projected through Entity, so the notification item itself
                    // is passed to EntitySave.
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.TerminalChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.TaxCategoryChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.TableChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.StreetChanged.Subscribe(item =>
                {
                    // Street notifications are also saved as received, prefixed with their
                    // revision.
                    EntitySave(item, item.Revision.ToString());
                }),
                _notificationService.ScreenChanged.Subscribe(item =>
                {
                    // Every screen uses the fixed id "screen", so all screens share one folder and
                    // one cached previous state. Each difference is therefore taken against the
                    // last screen of any kind.
                    ObjectSave("screen", item, "screen");
                }),
                _notificationService.RoleChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.RestaurantSectionChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.RestaurantChanged.Subscribe(item =>
                {
                    // The restaurant name is used as both the folder name and the cache key, with
                    // each character not allowed in file names replaced by "_".
                    var name = item.Name == null ? null : string.Join("_", item.Name.Split(Path.GetInvalidFileNameChars()));
                    // When the name is null the id is null as well. The files then go straight
                    // into the date folder, because ObjectSave substitutes "". For example,
                    // "Cafe/Main" becomes "Cafe_Main".
                    ObjectSave(name, item, name);
                }),
                _notificationService.ReserveChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Revision.ToString());
                }),
                _notificationService.RemovalTypeChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.RegionChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.ProductStocksListChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.ProductSizeChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.ProductScaleChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.ProductGroupChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.ProductChanged.Subscribe(item =>
                {
                    // Product notifications are saved as received, without projection.
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.ProductCategoryChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.PriceCategoryChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.PreliminaryOrderChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.PaymentTypeChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.OrderTypeChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.MarketingSourceChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.KitchenOrderChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    // This is a second subscription to the kitchen order stream, so each kitchen
                    // order change is queued twice for the same type and id. The first file is
                    // prefixed with the base order revision and the second with the kitchen order
                    // id. The second difference is taken against the state the first one just
                    // cached.
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.DonationTypeChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.DiscountTypeChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.DiscountCardChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.DeliverySettingsChanged.Subscribe(item =>
                {
                    // Delivery settings always use the fixed id "settings", so there is one state
                    // history for them.
                    ObjectSave("settings", item, "settings");
                }),
                _notificationService.DeliveryCancelCauseChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.CurrentUserChanged.Subscribe(item =>
                {
                    // The id is the fixed string "CurrentUser" and the prefix is the user's id. A
                    // switch to another user is therefore diffed against the previous user's
                    // state.
                    ObjectSave("CurrentUser", item, item.Id.ToString());
                }),
                _notificationService.CompoundItemTemplateChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.ClientChanged.Subscribe(item =>
                {
                    // Clients are saved as received, prefixed with their revision.
                    EntitySave(item, item.Revision.ToString());
                }),
                _notificationService.CityChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                }),
                _notificationService.CafeSessionChanged.Select(item => item.Entity).Subscribe(item =>
                {
                    EntitySave(item, item.Id.ToString());
                })
            };
        }

        private void ObjectSave(string id, object entity, string prefix)
        {
            // The saves run on the thread pool one after another, in the order of the notifications,
            // so each difference is taken from the state saved just before it. The notification
            // callback returns before anything is written. Errors from here on are only logged, never
            // passed back to the caller.
            lock (_saveLock)
            {
                // The continuation runs whatever the previous task's outcome, and the body catches
                // its own exceptions, so one failed save does not stop later ones.
                _lastSave = _lastSave.ContinueWith(previous =>
                {
                    try
                    {
                        // The runtime type name, not the declared type, is used both in the cache
                        // key and as a folder name.
                        var type = entity.GetType().Name;
                        // The ticks are read once, so the state file and its difference file get
                        // the same name in their two folders.
                        var ticks = DateTime.Now.Ticks;

                        // On the first save for a key, GetOrAdd stores the current JSON and
                        // returns it. That first difference therefore compares the state with
                        // itself.
                        JToken lastStateJson = JToken.Parse(_appCache.GetOrAdd($"last json {type} {id}", _ => entity.ToJson(Formatting.Indented)));
                        string newJson = entity.ToJson(Formatting.Indented);
                        JToken newStateJson = JToken.Parse(newJson);

                        // The cache is updated before the files are written. If a write then
                        // fails, the next difference is still taken from this state.
                        _appCache.Add($"last json {type} {id}", newJson);


                        // JsonDiffPatch compares the parsed trees and yields only what changed
                        // from the previous state to the new one.
                        var differences = new JsonDiffPatch().Diff(lastStateJson, newStateJson);
                        var diffJson = differences.ToJson(Formatting.Indented);

                        var changesDirPath = Path.Combine(_pluginIntegrationService.GetDataStorageDirectoryPath(), "Changes");
                        var typeDirPath = Path.Combine(changesDirPath, type);
                        // The date folder uses local time in day.month.year form. Changes are
                        // grouped per calendar day, and each day's first folder starts fresh for
                        // the id.
                        var dateDirPath = Path.Combine(typeDirPath, DateTime.Now.ToString("dd.MM.yyyy"));
                        // A null id turns into an empty segment, so the id folder becomes the date
                        // folder itself.
                        var idDirPath = Path.Combine(dateDirPath, id ?? "");
                        var statesDirPath = Path.Combine(idDirPath, "States");
                        var differencesDirPath = Path.Combine(idDirPath, "Differences");
                        // The resulting layout is Changes/type/date/id/States/"{prefix}
                        // {ticks}.json", with a matching file under Differences.
                        var statePath = Path.Combine(statesDirPath, $"{prefix} {ticks}.json");
                        var diffPath = Path.Combine(differencesDirPath, $"{prefix} {ticks}.json");

                        // The folders are checked and created from the outermost inward, before
                        // either file is written.
                        if (!Directory.Exists(changesDirPath))
                        {
                            Directory.CreateDirectory(changesDirPath);
                        }
                        if (!Directory.Exists(typeDirPath))
                        {
                            Directory.CreateDirectory(typeDirPath);
                        }
                        if (!Directory.Exists(dateDirPath))
                        {
                            Directory.CreateDirectory(dateDirPath);
                        }
                        if (!Directory.Exists(idDirPath))
                        {
                            Directory.CreateDirectory(idDirPath);
                        }
                        if (!Directory.Exists(statesDirPath))
                        {
                            Directory.CreateDirectory(statesDirPath);
                        }
                        if (!Directory.Exists(differencesDirPath))
                        {
                            Directory.CreateDirectory(differencesDirPath);
                        }

                        // The state is written before the difference. If writing the state throws,
                        // no difference file is written for this change.
                        File.WriteAllText(statePath, newJson);
                        File.WriteAllText(diffPath, diffJson);
                    }
                    catch (Exception exception)
                    {
                        // The error is only logged. The chain continues, and the notification that
                        // caused it is not retried.
                        _logger.Error(exception, exception.Message);
                    }
                }, System.Threading.Tasks.TaskScheduler.Default);
            }
        }

        /// <summary>
        /// The id comes from the entity's Id, so every entity type gets one folder per id. The
        /// prefix is chosen by the caller.
        /// </summary>
        private void EntitySave(IEntity entity, string prefix)
        {
            // This catch only sees failures while reading the id or queuing the save. Failures
            // during the write are logged inside the queued task.
            try 
            {
                ObjectSave(entity.Id.ToString(), entity, prefix);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, exception.Message);
            }
        }

        public void Dispose()
        {
            // Stops new notifications. Saves already queued on _lastSave still run to completion.
            _subscription.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
