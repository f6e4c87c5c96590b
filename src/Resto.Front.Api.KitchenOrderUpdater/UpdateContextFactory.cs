/*
 * Builds an UpdateContext for an order and its kitchen order, loading the order's external data
 * first. If that lookup throws, the error is logged as a warning and creation continues with an
 * empty dictionary.
 */
using System;
using System.Collections.Generic;

using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.KitchenOrderUpdater
{
  public class UpdateContextFactory
  {
    private readonly ILog _log;


    public UpdateContextFactory(ILog log)
    {
      _log = log ?? throw new ArgumentNullException(nameof(log));
    }


    public UpdateContext CreateInstance(IOrder order, IKitchenOrder kitchenOrder)
    {
      if(order is null)
      {
        throw new ArgumentNullException(nameof(order));
      }

      if(kitchenOrder is null)
      {
        throw new ArgumentNullException(nameof(kitchenOrder));
      }

      // This empty fallback is kept if the lookup below throws, so the context is built with no
      // external data.
      IReadOnlyDictionary<string, string> orderExternalData = new Dictionary<string, string>();
      try
      {
        orderExternalData = OperationArgumentExtensions.GetOrderAllExternalData(order, false);
      }
      catch(Exception e)
      {
        _log.WarnFormat("Failed to get order external data for order with {0} id {1}",
          order.Number, order.Id);
        _log.Warn(e.ToString());
      }
      return new UpdateContext(order, kitchenOrder, orderExternalData);
    }
  }
}
