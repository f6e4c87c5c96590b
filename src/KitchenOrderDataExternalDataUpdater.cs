/*
 * Copies order data into kitchen order external data whenever an order or its kitchen order
 * changes. A map from base order id to kitchen order id is seeded from the existing kitchen orders
 * and kept current by kitchen order notifications. Order change notifications use that map to find
 * the matching kitchen order. Each run builds an update context, and a series of helpers add only
 * the keys whose values differ from what is stored. Everything collected is then written in one
 * call together with the order revision, which is used to skip revisions already handled.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using JetBrains.Annotations;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Integration.Combo.Common;

namespace Resto.Front.Api.KitchenOrderUpdater
{
    internal class KitchenOrderDataExternalDataUpdater : DisposableImpl
    {
        private readonly ExternalDataKeys _externalDataKeys;
        private readonly IOperationService _operationService;
        private readonly ILog _logger;
        private readonly ComboSpecificationProvider _comboSpecProvider;
        private readonly UpdateContextFactory _updateContextFactory;
        private readonly ConcurrentDictionary<Guid, Guid> _ordersToKitchenMap;

        public KitchenOrderDataExternalDataUpdater(
            IOperationService operationService,
            ILog logger,
            ComboSpecificationProvider comboSpecProvider,
            ExternalDataKeys keys, 
            UpdateContextFactory updateContextFactory)
        {
            _operationService = operationService ?? throw new ArgumentNullException(nameof(operationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _comboSpecProvider = comboSpecProvider ?? throw new ArgumentNullException(nameof(comboSpecProvider));
            _externalDataKeys = keys ?? throw new ArgumentNullException(nameof(keys));
            _updateContextFactory = updateContextFactory ?? throw new ArgumentNullException(nameof(updateContextFactory));

            // Seeds the map with kitchen orders that have a base order id. If two kitchen orders
            // share a base order id, ToDictionary throws and construction fails.
            _ordersToKitchenMap = new ConcurrentDictionary<Guid, Guid>(
                PluginContext.Operations.GetKitchenOrders(false)
                    .Where(i => i.BaseOrderId != Guid.Empty)
                    .ToDictionary(o => o.BaseOrderId, o => o.Id)
            );

            // Both subscriptions go into Resources, so disposing the updater unsubscribes them.
            Resources.Add(PluginContext.Notifications.KitchenOrderChanged.Subscribe(UpdateKitchenOrdersCache));
            Resources.Add(PluginContext.Notifications.OrderChanged.Subscribe(e => UpdateOrderIfNeed(e.Entity)));
        }

        private void UpdateKitchenOrdersCache(EntityChangedEventArgs<IKitchenOrder> orderChangeEvent)
        {
            try
            {
                _logger.InfoFormat(
                    "KitchenOrder id: {0}, number: {1}, revision: {2}, isExternal: {3}",
                    orderChangeEvent.Entity.Id,
                    orderChangeEvent.Entity.Number,
                    orderChangeEvent.Entity.Revision,
                    orderChangeEvent.Entity.IsExternal
                );

                if (orderChangeEvent.Entity.BaseOrderId == Guid.Empty)
                {
                    _logger.Warn("Base order id is empty!");
                    return;
                }
                // A delete for an order not in the map falls through to the insert check and does
                // nothing. Update events never change the map.
                if ((orderChangeEvent.EventType == EntityEventType.Deleted) &&
                    _ordersToKitchenMap.ContainsKey(orderChangeEvent.Entity.BaseOrderId))
                {
                    _ordersToKitchenMap.TryRemove(orderChangeEvent.Entity.BaseOrderId, out _);
                    return;
                }
                // An insert overwrites any earlier mapping. It is processed at once because order
                // changes that arrived before the kitchen order existed had nothing to map to.
                if (orderChangeEvent.EventType == EntityEventType.Inserted)
                {
                    _ordersToKitchenMap[orderChangeEvent.Entity.BaseOrderId] = orderChangeEvent.Entity.Id;

                    var order = _operationService.TryGetOrderById(orderChangeEvent.Entity.BaseOrderId);
                    if (order != null)
                    {
                        ProcessOrderData(order, orderChangeEvent.Entity);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }

        private void UpdateOrderIfNeed(IOrder order)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                _logger.InfoFormat(
                    "Order changed. Id: {0}, number: {1}, revision: {2}, closeTime: {3}.",
                    order.Id,
                    order.Number,
                    order.Revision,
                    order.CloseTime?.ToString("O") ?? "NULL"
                );

                // Orders that have no kitchen order are ignored, but the finally block still logs
                // their elapsed time.
                if (!_ordersToKitchenMap.TryGetValue(order.Id, out var kitchenId))
                {
                    return;
                }

                var kitchenOrder = _operationService.TryGetKitchenOrderById(kitchenId);
                if (kitchenOrder != null)
                {
                    ProcessOrderData(order, kitchenOrder);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
            }
            finally
            {
                sw.Stop();
                _logger.InfoFormat(
                    "Order processed. Id: {0}, number: {1}, revision: {2}, elapsedTime: {3} ms.",
                    order.Id, 
                    order.Number,
                    order.Revision,
                    sw.ElapsedMilliseconds
                );
            }
        }

        /// <summary>
        /// Collects changes through the helpers into the context's two dictionaries, then writes
        /// them together. Each helper catches and logs its own exceptions, so one failing step does
        /// not stop the later ones.
        /// </summary>
        private void ProcessOrderData(IOrder order, [NotNull] IKitchenOrder kitchenOrder)
        {
            _logger.InfoFormat("Processing of IOrder number: {0} revision: {1} id: {2}.",
                order.Number.ToString(), order.Revision.ToString(), order.Id.ToString("D"));
            _logger.InfoFormat("IKitchenOrder number: {0}, id: {1}", kitchenOrder.Number.ToString(), kitchenOrder.Id.ToString("D"));
            if (order.Status == OrderStatus.Deleted)
            {
                _logger.Info("Processing was skipped. Because the order is deleted.");
                return;
            }

            // A missing or unparsable stored revision leaves revision at 0, so any positive order
            // revision is processed.
            int.TryParse(
                _operationService.TryGetKitchenOrderExternalDataByKey(kitchenOrder, ExternalDataKeys.RevisionKey),
                out var revision);

            // If the stored revision is 7, order revision 7 is skipped and revision 8 goes ahead.
            if (order.Revision <= revision)
            {
                _logger.Warn("Processing was skipped. Because this revision was too old.");
                return;
            }

            var ctx = _updateContextFactory.CreateInstance(order, kitchenOrder);
            TryProcessCombo(ctx);
            TryAddOrderCreateTimeToKitchenOrder(ctx);
            TryAddWriteOffPaymentNameToKitchenOrderIfChanged(ctx);
            UpdateKitchenExternalDataIfNeed(ctx, ExternalDataKeys.OrderOpenTimeStampKey, order.OpenTime.ToString("O"));
            TryAddPrintedItemsCount(ctx);
           
            TryAddPaymentTimeToKitchenOrder(ctx, ExternalDataKeys.PaymentTimeKey);

            TryAddOrderStatusToKitchenOrder(ctx);
            // These keys are copied from the context's external data only when it holds any
            // entries at all.
            if (ctx.AllExternalData.Any())
            {
                TryToMoveExternalData(ctx, ExternalDataKeys.SaveTimeKey);
                TryToMoveExternalData(ctx, ExternalDataKeys.IsSkipCarKey);
                TryToMoveExternalData(ctx, ExternalDataKeys.CashNumberKey);
                TryToMoveExternalData(ctx, ExternalDataKeys.TotalTimeStampKey);
                TryToMoveExternalData(ctx, ExternalDataKeys.IsPaymentTerminalKey);
                TryToMoveExternalData(ctx, ExternalDataKeys.OpenForPaymentTimeKey);
                TryToMoveExternalData(ctx, ExternalDataKeys.CallButtonClickTimeStampKey);
            }

            // The revision is stored only when something else changed. A revision that brings no
            // new data leaves the stored revision as it was.
            if (ctx.KitchenOrderCookingItemExternalDataDictionary.Any() || ctx.KitchenOrderExternalDataDictionary.Any())
            {
                ctx.KitchenOrderExternalDataDictionary.Add(ExternalDataKeys.RevisionKey,
                    new ExternalDataItem(order.Revision.ToString(), false));

                _logger.InfoFormat("Try to add or update IKitchenOrder with next new data: '{0}', '{1}'.",
                    JsonConvert.SerializeObject(ctx.KitchenOrderExternalDataDictionary, Formatting.Indented),
                    JsonConvert.SerializeObject(ctx.KitchenOrderCookingItemExternalDataDictionary,
                        Formatting.Indented));

                _operationService.ComplexAddOrUpdateKitchenOrderAndItemsExternalData(kitchenOrder,
                    ctx.KitchenOrderExternalDataDictionary, ctx.KitchenOrderCookingItemExternalDataDictionary);
                _logger.Info("Success added or updated keys.");
            }
            else
            {
                _logger.Info("There is no new data to update the kitchen order.");
            }

            _logger.InfoFormat("Order revision: {0} was processed.", order.Revision.ToString());
        }

        /// <summary>
        /// Tags each kitchen item that belongs to a combo group with the first three characters of
        /// the combo's kitchen tag. Combos are matched by SourceActionId, and the first match wins.
        /// </summary>
        private void TryProcessCombo(UpdateContext ctx)
        {
            try
            {
                if (ctx.Order.Combos.Any() == false)
                {
                    return;
                }

                // This goes through the provider cache, so the client may be called when the cache
                // is empty or has expired.
                IReadOnlyList<ComboSpecification> combosWithKitchenTags = _comboSpecProvider.GetCombosWithKitchenTags();
                if (combosWithKitchenTags.Any() == false)
                {
                    return;
                }

                foreach (IOrderCombo combo in ctx.Order.Combos)
                {
                    string kitchenTag = combosWithKitchenTags
                        .FirstOrDefault(x => x.SourceActionId == combo.SourceActionId)?.KitchenTag;

                    if (string.IsNullOrWhiteSpace(kitchenTag))
                    {
                        continue;
                    }

                    foreach (KeyValuePair<ComboGroupIdAndName, Guid> comboGroup in combo.OrderRootItemsByGroups)
                    {
                        // Combo groups whose root item has no cooking item in the kitchen order
                        // are skipped.
                        IKitchenOrderCookingItem kitchenOrderCookingItem = ctx.KitchenOrder.Items
                            .FirstOrDefault(x => x.BaseOrderItemId == comboGroup.Value);

                        if (kitchenOrderCookingItem != null)
                        {
                            IReadOnlyDictionary<string, string> extData = _operationService.GetKitchenOrderItemAllExternalData(
                                ctx.KitchenOrder,
                                kitchenOrderCookingItem.BaseOrderItemId,
                                false);


                            // For example, a tag of "Breakfast" becomes "Bre", while a
                            // two-character tag is kept whole.
                            string comboTag = kitchenTag.Length >= 3 ? kitchenTag.Substring(0, 3) : kitchenTag;

                            // Writes when the key is absent or the stored non-null value differs.
                            // A key stored with a null value is left unchanged.
                            if (!extData.TryGetValue(ExternalDataKeys.ComboTagsOrderItemKey, out string val) ||
                                ((val != null) && !val.Equals(comboTag)))
                            {
                                _logger.InfoFormat("Try add to kitchen order item '{0}' value: '{1}'.", kitchenOrderCookingItem.Id, comboTag);
                                var externalDataItem = new ExternalDataItem(comboTag, true);
                                var orderItemExternalDataItemDictionary = new Dictionary<string, ExternalDataItem>(1)
                                {
                                    {ExternalDataKeys.ComboTagsOrderItemKey, externalDataItem},
                                };
                                ctx.KitchenOrderCookingItemExternalDataDictionary.Add(kitchenOrderCookingItem,
                                    orderItemExternalDataItemDictionary);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }

        private void TryAddPaymentTimeToKitchenOrder(UpdateContext context, string externalDataKey)
        {
            try
            {
                // Nothing is written while the order is open, so a payment time stored earlier
                // stays in place.
                string closeTime = context.Order.CloseTime?.ToString("O") ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(closeTime))
                {
                    UpdateKitchenExternalDataIfNeed(context, externalDataKey, closeTime);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }

        private void TryToMoveExternalData(UpdateContext ctx, string externalDataKey)
        {
            try
            {
                if (ctx.AllExternalData.TryGetValue(externalDataKey, out var data) &&
                    !string.IsNullOrWhiteSpace(data))
                {
                    UpdateKitchenExternalDataIfNeed(ctx, externalDataKey, data);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }

        private void TryAddOrderStatusToKitchenOrder(UpdateContext ctx)
        {
            try
            {
                // A missing or unparsable flag leaves isTotalScreen false.
                bool.TryParse(
                    ctx.AllExternalData.TryGetValue(ExternalDataKeys.TotalScreenFlagKey, out var totalScreenData)
                        ? totalScreenData
                        : null,
                    out var isTotalScreen);
                string status;
                // An open order with the flag set gets the first status, and a closed order gets
                // the second whatever the flag says. Otherwise the status is an empty string.
                if (ctx.Order.CloseTime.HasValue == false && isTotalScreen)
                {
                    status = "Итого";
                }
                else if (ctx.Order.CloseTime.HasValue)
                {
                    status = "Оплачен";
                }
                else
                {
                    status = string.Empty;
                }

                UpdateKitchenExternalDataIfNeed(ctx, ExternalDataKeys.OrderStatusKey, status);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }

        private void TryAddWriteOffPaymentNameToKitchenOrderIfChanged(UpdateContext ctx)
        {
            try
            {
                // Only the first payment is examined; write-off payments in later positions are
                // not seen.
                var paymentItem = ctx.Order.Payments.FirstOrDefault();
                if (paymentItem?.Type.Kind == PaymentTypeKind.WriteOff)
                {
                    // The name is compared exactly with the configured employee-meals payment type
                    // name to choose between the two labels.
                    var writeOffName = paymentItem.Type.Name ==
                                       _externalDataKeys.EmployeeMealsPaymentTypeName
                        ? "Еда сотрудника"
                        : "Списание";
                    UpdateKitchenExternalDataIfNeed(ctx, ExternalDataKeys.WriteOffNameKey, writeOffName);
                    UpdateKitchenExternalDataIfNeed(ctx, ExternalDataKeys.WriteOffPaymentTypeNameKey,
                        paymentItem.Type.Name);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }

        private void TryAddOrderCreateTimeToKitchenOrder(UpdateContext ctx)
        {
            try
            {
                var externalDataKey = ExternalDataKeys.KitchenOrderCreateTimeKey;
                // The key is written only while the stored value is blank, so it keeps the local
                // time of the first processing run and not the order's open time.
                if (string.IsNullOrWhiteSpace(
                        _operationService.TryGetKitchenOrderExternalDataByKey(ctx.KitchenOrder, externalDataKey)))
                {
                    ctx.KitchenOrderExternalDataDictionary.Add(externalDataKey,
                        new ExternalDataItem(DateTime.Now.ToString("O"), false));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }

        private void UpdateKitchenExternalDataIfNeed(UpdateContext ctx, string externalDataKey, string data)
        {
            try
            {
                // Uses an ordinal string comparison, so only values that actually differ are
                // queued. Repeated runs with the same data add nothing, and that keeps the final
                // write and the revision update from happening.
                if (_operationService.TryGetKitchenOrderExternalDataByKey(ctx.KitchenOrder, externalDataKey) != data)
                {
                    ctx.KitchenOrderExternalDataDictionary.Add(externalDataKey,
                        new ExternalDataItem(data, false));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }

        private void TryAddPrintedItemsCount(UpdateContext updateContext)
        {
            try
            {
                // Only items with a print time are counted. For example, with five items where
                // three are printed and one of those is deleted, the counts are "2" and "1".
                int printedItemsCount = updateContext.Order.Items.Count(a => a.PrintTime != null && a.Deleted == false);
                int deletedPrintedItemsCount = updateContext.Order.Items.Count(a => a.PrintTime != null && a.Deleted);
                UpdateKitchenExternalDataIfNeed(updateContext, ExternalDataKeys.PrintedItemsCountKey, 
                    printedItemsCount.ToString());
                UpdateKitchenExternalDataIfNeed(updateContext, ExternalDataKeys.DeletedPrintedItemsCountKey, 
                    deletedPrintedItemsCount.ToString());
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }
    }
}
