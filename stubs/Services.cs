// Stand-in for the front application's API (see README).
using System;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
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

namespace Resto.Front.Api
{
    /// <summary>
    /// The front application's own notification service declares many more notifications than the
    /// ones listed here.
    /// </summary>
    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<Order>> OrderChanged { get; }
        IObservable<EntityChangedEventArgs<KitchenOrder>> KitchenOrderChanged { get; }
        IObservable<EntityChangedEventArgs<User>> UserChanged { get; }
        IObservable<TerminalsGroup> TerminalsGroupChanged { get; }
        IObservable<EntityChangedEventArgs<Terminal>> TerminalChanged { get; }
        IObservable<EntityChangedEventArgs<TaxCategory>> TaxCategoryChanged { get; }
        IObservable<EntityChangedEventArgs<Table>> TableChanged { get; }
        IObservable<Street> StreetChanged { get; }
        IObservable<Screen> ScreenChanged { get; }
        IObservable<EntityChangedEventArgs<Role>> RoleChanged { get; }
        IObservable<EntityChangedEventArgs<RestaurantSection>> RestaurantSectionChanged { get; }
        IObservable<Restaurant> RestaurantChanged { get; }
        IObservable<EntityChangedEventArgs<Reserve>> ReserveChanged { get; }
        IObservable<EntityChangedEventArgs<RemovalType>> RemovalTypeChanged { get; }
        IObservable<EntityChangedEventArgs<Region>> RegionChanged { get; }
        IObservable<EntityChangedEventArgs<ProductStocksList>> ProductStocksListChanged { get; }
        IObservable<EntityChangedEventArgs<ProductSize>> ProductSizeChanged { get; }
        IObservable<EntityChangedEventArgs<ProductScale>> ProductScaleChanged { get; }
        IObservable<EntityChangedEventArgs<ProductGroup>> ProductGroupChanged { get; }
        IObservable<Product> ProductChanged { get; }
        IObservable<EntityChangedEventArgs<ProductCategory>> ProductCategoryChanged { get; }
        IObservable<EntityChangedEventArgs<PriceCategory>> PriceCategoryChanged { get; }
        IObservable<EntityChangedEventArgs<PreliminaryOrder>> PreliminaryOrderChanged { get; }
        IObservable<EntityChangedEventArgs<PaymentType>> PaymentTypeChanged { get; }
        IObservable<EntityChangedEventArgs<OrderType>> OrderTypeChanged { get; }
        IObservable<EntityChangedEventArgs<MarketingSource>> MarketingSourceChanged { get; }
        IObservable<EntityChangedEventArgs<DonationType>> DonationTypeChanged { get; }
        IObservable<EntityChangedEventArgs<DiscountType>> DiscountTypeChanged { get; }
        IObservable<EntityChangedEventArgs<DiscountCard>> DiscountCardChanged { get; }
        IObservable<DeliverySettings> DeliverySettingsChanged { get; }
        IObservable<EntityChangedEventArgs<DeliveryCancelCause>> DeliveryCancelCauseChanged { get; }
        IObservable<User> CurrentUserChanged { get; }
        IObservable<EntityChangedEventArgs<CompoundItemTemplate>> CompoundItemTemplateChanged { get; }
        IObservable<Client> ClientChanged { get; }
        IObservable<EntityChangedEventArgs<City>> CityChanged { get; }
        IObservable<EntityChangedEventArgs<CafeSession>> CafeSessionChanged { get; }
    }

    /// <summary>
    /// The front application's own operation service offers many more operations than this single
    /// order lookup.
    /// </summary>
    public interface IOperationService
    {
        Order GetOrderById(Guid orderId);
    }

    public interface IPluginIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }
}
