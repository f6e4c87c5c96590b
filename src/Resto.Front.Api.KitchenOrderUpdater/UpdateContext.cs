/*
 * Bundles an order, its kitchen order and the order's external data for one update pass. It also
 * holds two mutable dictionaries that collect external data items for the kitchen order and for
 * each cooking item. The constructor rejects null inputs, and both dictionaries start empty.
 */
using System;
using System.Collections.Generic;

using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.KitchenOrderUpdater
{
  public class UpdateContext
  {
    public UpdateContext(IOrder order, IKitchenOrder kitchenOrder, IReadOnlyDictionary<string, string> allExternalData)
    {
      Order = order ?? throw new ArgumentNullException(nameof(order));
      KitchenOrder = kitchenOrder ?? throw new ArgumentNullException(nameof(kitchenOrder));
      AllExternalData = allExternalData ?? throw new ArgumentNullException(nameof(allExternalData));
      // These start empty. The getters expose mutable instances, so callers add entries through
      // the context itself.
      KitchenOrderExternalDataDictionary = new Dictionary<string, ExternalDataItem>();
      KitchenOrderCookingItemExternalDataDictionary = new Dictionary<IKitchenOrderCookingItem, IDictionary<string, ExternalDataItem>>();
    }

    public IReadOnlyDictionary<string, string> AllExternalData { get; }
    public IOrder Order { get; }
    public IKitchenOrder KitchenOrder { get; }
    public Dictionary<string, ExternalDataItem> KitchenOrderExternalDataDictionary { get; }
    public Dictionary<IKitchenOrderCookingItem, IDictionary<string, ExternalDataItem>> KitchenOrderCookingItemExternalDataDictionary { get; }
  }
}
