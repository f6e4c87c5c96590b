// Stand-in for the data types of iikoFront's plug-in API (Resto.Front.Api.Data.*), which no registry
// serves: only the members that KitchenOrderUpdater reads. InMemoryFront.cs holds the host's classes.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Extensions
{
    public enum EntityEventType
    {
        Inserted,
        Updated,
        Deleted
    }

    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity, EntityEventType eventType)
        {
            Entity = entity;
            EventType = eventType;
        }

        public T Entity { get; }
        public EntityEventType EventType { get; }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public sealed class ExternalDataItem
    {
        public ExternalDataItem(string value, bool isPublic)
        {
            Value = value;
            IsPublic = isPublic;
        }

        public string Value { get; }
        public bool IsPublic { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Closed,
        Deleted
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        int Revision { get; }
        DateTime OpenTime { get; }
        DateTime? CloseTime { get; }
        OrderStatus Status { get; }
        IReadOnlyList<IOrderItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IOrderCombo> Combos { get; }
    }

    public interface IOrderItem
    {
        DateTime? PrintTime { get; }
        bool Deleted { get; }
    }

    public interface IOrderCombo
    {
        Guid SourceActionId { get; }
        IReadOnlyDictionary<ComboGroupIdAndName, Guid> OrderRootItemsByGroups { get; }
    }

    public sealed class ComboGroupIdAndName
    {
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind
    {
        WriteOff
    }

    public interface IPaymentType
    {
        PaymentTypeKind Kind { get; }
        string Name { get; }
    }

    public interface IPaymentItem
    {
        IPaymentType Type { get; }
    }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public interface IKitchenOrder
    {
        Guid Id { get; }
        int Number { get; }
        int Revision { get; }
        bool IsExternal { get; }
        Guid BaseOrderId { get; }
        IReadOnlyList<IKitchenOrderCookingItem> Items { get; }
    }

    public interface IKitchenOrderCookingItem
    {
        Guid Id { get; }
        Guid BaseOrderItemId { get; }
    }
}
