// Stand-in for iikoFront's plug-in API (Resto.Front.Api), which no registry serves:
// only the members that KitchenOrderUpdater calls. iikoFront itself, the host, is not rebuilt;
// InMemoryFront.cs plays its part.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;

namespace Resto.Front.Api
{
    /// <summary>A plug-in that iikoFront creates and disposes when it stops.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
    }

    public interface IOperationService
    {
        IReadOnlyList<IKitchenOrder> GetKitchenOrders(bool includeDeleted);
        IOrder TryGetOrderById(Guid orderId);
        IKitchenOrder TryGetKitchenOrderById(Guid kitchenOrderId);
        string TryGetKitchenOrderExternalDataByKey(IKitchenOrder kitchenOrder, string key);
        IReadOnlyDictionary<string, string> GetKitchenOrderItemAllExternalData(IKitchenOrder kitchenOrder, Guid baseOrderItemId, bool onlyPublic);
        IReadOnlyDictionary<string, string> GetOrderAllExternalData(IOrder order, bool onlyPublic);
        void ComplexAddOrUpdateKitchenOrderAndItemsExternalData(IKitchenOrder kitchenOrder,
            IDictionary<string, ExternalDataItem> kitchenOrderData,
            IDictionary<IKitchenOrderCookingItem, IDictionary<string, ExternalDataItem>> cookingItemsData);
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChanged { get; }
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
    }

    public static class OperationArgumentExtensions
    {
        public static IReadOnlyDictionary<string, string> GetOrderAllExternalData(this IOrder order, bool onlyPublic)
        {
            return PluginContext.Operations.GetOrderAllExternalData(order, onlyPublic);
        }
    }

    /// <summary>What iikoFront hands its plug-ins; the host sets it with <see cref="Initialize"/> before it creates one.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; private set; }
        public static IOperationService Operations { get; private set; }
        public static INotificationService Notifications { get; private set; }
        public static string ShutdownReason { get; private set; }

        public static void Initialize(ILog log, IOperationService operations, INotificationService notifications)
        {
            Log = log;
            Operations = operations;
            Notifications = notifications;
            ShutdownReason = null;
        }

        public static void Shutdown(string reason)
        {
            Log.Warn($"Plug-in shutdown: {reason}");
            ShutdownReason = reason;
        }
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>iikoFront's licence module of the plug-in; iikoFront checks it before loading the plug-in, this stand-in does not.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}
