// Stand-in for iikoFront, the host program, which is not rebuilt: an in-memory front that keeps
// orders, kitchen orders and their external data, serves the plug-in's operations, and tells the
// plug-in of each order and kitchen order that the host adds, changes or deletes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Extensions;

namespace Resto.Front.Api.Stubs
{
    public sealed class InMemoryFront : IOperationService, INotificationService
    {
        private readonly Dictionary<Guid, IOrder> _orders = new Dictionary<Guid, IOrder>();
        private readonly Dictionary<Guid, IKitchenOrder> _kitchenOrders = new Dictionary<Guid, IKitchenOrder>();
        // A deleted kitchen order stays readable by its id, as a deleted order does.
        private readonly HashSet<Guid> _deletedKitchenOrders = new HashSet<Guid>();
        // External data of orders, kitchen orders and cooking items, by the entity's id.
        private readonly Dictionary<Guid, Dictionary<string, ExternalDataItem>> _externalData = new Dictionary<Guid, Dictionary<string, ExternalDataItem>>();
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();
        private readonly Subject<EntityChangedEventArgs<IKitchenOrder>> _kitchenOrderChanged = new Subject<EntityChangedEventArgs<IKitchenOrder>>();

        public IObservable<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChanged => _kitchenOrderChanged;
        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;

        public void AddOrUpdateOrder(IOrder order) => AddOrUpdate(_orders, order.Id, order, _orderChanged);

        public void AddOrUpdateKitchenOrder(IKitchenOrder kitchenOrder) => AddOrUpdate(_kitchenOrders, kitchenOrder.Id, kitchenOrder, _kitchenOrderChanged);

        public void DeleteKitchenOrder(IKitchenOrder kitchenOrder)
        {
            _deletedKitchenOrders.Add(kitchenOrder.Id);
            _kitchenOrderChanged.OnNext(new EntityChangedEventArgs<IKitchenOrder>(kitchenOrder, EntityEventType.Deleted));
        }

        public void SetExternalData(Guid entityId, string key, ExternalDataItem item)
        {
            if (!_externalData.TryGetValue(entityId, out var data))
            {
                _externalData[entityId] = data = new Dictionary<string, ExternalDataItem>();
            }
            data[key] = item;
        }

        public IReadOnlyDictionary<string, string> GetExternalData(Guid entityId, bool onlyPublic = false)
        {
            return _externalData.TryGetValue(entityId, out var data)
                ? data.Where(x => !onlyPublic || x.Value.IsPublic).ToDictionary(x => x.Key, x => x.Value.Value)
                : new Dictionary<string, string>();
        }

        public IReadOnlyList<IKitchenOrder> GetKitchenOrders(bool includeDeleted) =>
            _kitchenOrders.Values.Where(x => includeDeleted || !_deletedKitchenOrders.Contains(x.Id)).ToList();

        public IOrder TryGetOrderById(Guid orderId) => _orders.TryGetValue(orderId, out var order) ? order : null;

        public IKitchenOrder TryGetKitchenOrderById(Guid kitchenOrderId) =>
            _kitchenOrders.TryGetValue(kitchenOrderId, out var kitchenOrder) ? kitchenOrder : null;

        public string TryGetKitchenOrderExternalDataByKey(IKitchenOrder kitchenOrder, string key) =>
            GetExternalData(kitchenOrder.Id).TryGetValue(key, out var value) ? value : null;

        public IReadOnlyDictionary<string, string> GetKitchenOrderItemAllExternalData(IKitchenOrder kitchenOrder, Guid baseOrderItemId, bool onlyPublic) =>
            GetExternalData(kitchenOrder.Items.Single(x => x.BaseOrderItemId == baseOrderItemId).Id, onlyPublic);

        public IReadOnlyDictionary<string, string> GetOrderAllExternalData(IOrder order, bool onlyPublic) =>
            GetExternalData(order.Id, onlyPublic);

        public void ComplexAddOrUpdateKitchenOrderAndItemsExternalData(IKitchenOrder kitchenOrder,
            IDictionary<string, ExternalDataItem> kitchenOrderData,
            IDictionary<IKitchenOrderCookingItem, IDictionary<string, ExternalDataItem>> cookingItemsData)
        {
            foreach (var item in kitchenOrderData)
            {
                SetExternalData(kitchenOrder.Id, item.Key, item.Value);
            }
            foreach (var cookingItem in cookingItemsData)
            {
                foreach (var item in cookingItem.Value)
                {
                    SetExternalData(cookingItem.Key.Id, item.Key, item.Value);
                }
            }
        }

        private static void AddOrUpdate<T>(Dictionary<Guid, T> entities, Guid id, T entity, Subject<EntityChangedEventArgs<T>> changed)
        {
            var eventType = entities.ContainsKey(id) ? EntityEventType.Updated : EntityEventType.Inserted;
            entities[id] = entity;
            changed.OnNext(new EntityChangedEventArgs<T>(entity, eventType));
        }
    }

    /// <summary>The front's log: each line to the console.</summary>
    public sealed class ConsoleLog : ILog
    {
        public void Info(string message) => Console.WriteLine($"INFO  {message}");
        public void InfoFormat(string format, params object[] args) => Info(string.Format(format, args));
        public void Warn(string message) => Console.WriteLine($"WARN  {message}");
        public void WarnFormat(string format, params object[] args) => Warn(string.Format(format, args));
        public void Error(string message) => Console.WriteLine($"ERROR {message}");
    }

    // Plain data for the host to fill.
    public sealed class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public int Revision { get; set; }
        public DateTime OpenTime { get; set; } = DateTime.Now;
        public DateTime? CloseTime { get; set; }
        public OrderStatus Status { get; set; }
        public IReadOnlyList<IOrderItem> Items { get; set; } = new IOrderItem[0];
        public IReadOnlyList<IPaymentItem> Payments { get; set; } = new IPaymentItem[0];
        public IReadOnlyList<IOrderCombo> Combos { get; set; } = new IOrderCombo[0];
    }

    public sealed class OrderItem : IOrderItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime? PrintTime { get; set; }
        public bool Deleted { get; set; }
    }

    public sealed class OrderCombo : IOrderCombo
    {
        public Guid SourceActionId { get; set; }
        public IReadOnlyDictionary<ComboGroupIdAndName, Guid> OrderRootItemsByGroups { get; set; }
    }

    public sealed class PaymentItem : IPaymentItem, IPaymentType
    {
        public PaymentTypeKind Kind { get; set; }
        public string Name { get; set; }
        public IPaymentType Type => this;
    }

    public sealed class KitchenOrder : IKitchenOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public int Revision { get; set; }
        public bool IsExternal { get; set; }
        public Guid BaseOrderId { get; set; }
        public IReadOnlyList<IKitchenOrderCookingItem> Items { get; set; } = new IKitchenOrderCookingItem[0];
    }

    public sealed class KitchenOrderCookingItem : IKitchenOrderCookingItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid BaseOrderItemId { get; set; }
    }
}
