/*
 * Drives the KitchenOrderUpdater plug-in through the in-memory front that PluginTest sets up, and
 * checks the external data the plug-in leaves on kitchen orders. Each test builds orders and
 * kitchen orders with AddOrder and AddKitchenOrder, raises an order's revision with Change, and
 * reads results back with Data or ComboTag. Settings edits and combo files are written before
 * Start, and events that a test wants the plug-in to see come after it. The one exception is a
 * kitchen order added before Start, which checks the mapping done at start.
 */
using System;
using System.IO;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Integration.Combo.Common;
using Resto.Front.Api.Stubs;
using Xunit;
using static Resto.Front.Api.KitchenOrderUpdater.ExternalDataKeys;

namespace Tests
{
    public class KitchenOrderUpdaterTests : PluginTest
    {
        [Fact]
        public void StartEnabled_WritesUntilDisposed()
        {
            Start();
            var order = AddOrder();
            var kitchenOrder = AddKitchenOrder(order);

            // The shipped Settings.xml value of the payment type name must appear in the log in
            // this quoted form, so the settings are expected to be logged at start.
            Assert.Contains("\"EmployeeMealsPaymentTypeName\": \"Питание персонала\"", Log.ToString());
            Assert.Contains("'KitchenOrderUpdater' started success.", Log.ToString());
            // The kitchen order is expected to carry the order's revision, which AddOrder sets to
            // 1, from the moment it is inserted.
            Assert.Equal("1", Data(kitchenOrder, RevisionKey));
            Plugin.Dispose();
            // This change publishes revision 2 after Dispose. The key stays at 1, which shows that
            // the plug-in no longer handles the front's events.
            Change(order, x => x.CloseTime = DateTime.Now);
            Assert.Equal("1", Data(kitchenOrder, RevisionKey));
        }

        [Fact]
        public void StartDisabled_ShutsDownAndSubscribesNothing()
        {
            SetSetting("PluginEnabled", "false");
            Start();
            var kitchenOrder = AddKitchenOrder(AddOrder());

            // The capital F in 'False' shows that the value is expected to be read as a bool and
            // then formatted back.
            Assert.Equal("Shutdown by parameter: PluginEnabled 'False'", PluginContext.ShutdownReason);
            // With the plug-in shut down, a kitchen order inserted afterwards gets no data at all.
            Assert.Null(Data(kitchenOrder, RevisionKey));
        }

        [Fact]
        public void StartMisconfigured_LogsTheErrorInsteadOfThrowing()
        {
            // A null value removes the parameter from Settings.xml, so reading it must fail.
            SetSetting("EmployeeMealsPaymentTypeName", null);
            Start();
            const string error = "System.ArgumentException: Parameter with the name 'EmployeeMealsPaymentTypeName' was not found.";
            Assert.Contains("ERROR " + error, Log.ToString());
            // The same error must also reach the event-log writer as "journal/source ERROR
            // message", which its stub writes to standard error and so into Errors.
            Assert.Contains("iikoFront/KitchenOrderUpdater ERROR " + error, Errors.ToString());

            // Dispose writes the shipped settings back, so deleting the file here does not affect
            // other tests.
            File.Delete(SettingsPath);
            Start();
            Assert.Contains("ERROR System.IO.FileNotFoundException", Log.ToString());
        }

        [Fact]
        public void KitchenOrders_MappedAtStartAndOnInsertUnmappedOnDelete()
        {
            var existingOrder = AddOrder();
            var existing = AddKitchenOrder(existingOrder);
            Start();
            // The kitchen order was inserted while nothing was subscribed. Revision 2 landing on
            // it shows that kitchen orders that already exist are picked up at start.
            Change(existingOrder);
            Assert.Equal("2", Data(existing, RevisionKey));

            var order = AddOrder();
            var kitchenOrder = AddKitchenOrder(order);
            Assert.Equal("1", Data(kitchenOrder, RevisionKey));
            Front.DeleteKitchenOrder(kitchenOrder);
            // The kitchen order has been deleted, so closing its order must not write a payment
            // time onto it.
            Change(order, x => x.CloseTime = DateTime.Now);
            Assert.Null(Data(kitchenOrder, PaymentTimeKey));
        }

        [Fact]
        public void KitchenOrderWithoutBaseOrder_SkippedWithWarning()
        {
            Start();
            // A new KitchenOrder has Guid.Empty as its BaseOrderId, which is the case that
            // triggers the warning.
            Front.AddOrUpdateKitchenOrder(new KitchenOrder());
            Assert.Contains("WARN  Base order id is empty!", Log.ToString());
        }

        [Fact]
        public void OrderState_WrittenOntoKitchenOrder()
        {
            var printTime = DateTime.Now;
            Start();
            // Of these four items, two are printed, one is printed and deleted, and one is
            // unprinted. The counts expected below are 2 printed and 1 deleted-printed: a deleted
            // item counts only as deleted, and an unprinted one counts in neither.
            var order = AddOrder(new OrderItem { PrintTime = printTime }, new OrderItem { PrintTime = printTime },
                new OrderItem { PrintTime = printTime, Deleted = true }, new OrderItem());
            // These keys are expected to be copied unchanged from the order's external data onto
            // the kitchen order.
            string[] movedKeys =
            {
                SaveTimeKey, IsSkipCarKey, CashNumberKey, TotalTimeStampKey,
                IsPaymentTerminalKey, OpenForPaymentTimeKey, CallButtonClickTimeStampKey,
            };
            foreach (var key in movedKeys)
            {
                SetOrderData(order, key, key + " value");
            }
            SetOrderData(order, TotalScreenFlagKey, "true");
            var kitchenOrder = AddKitchenOrder(order);

            var createTime = Data(kitchenOrder, KitchenOrderCreateTimeKey);
            Assert.NotEmpty(createTime);
            // Times are written in the round-trip "O" format.
            Assert.Equal(order.OpenTime.ToString("O"), Data(kitchenOrder, OrderOpenTimeStampKey));
            Assert.Equal("2", Data(kitchenOrder, PrintedItemsCountKey));
            Assert.Equal("1", Data(kitchenOrder, DeletedPrintedItemsCountKey));
            Assert.Equal("Итого", Data(kitchenOrder, OrderStatusKey));
            foreach (var key in movedKeys)
            {
                Assert.Equal(key + " value", Data(kitchenOrder, key));
            }

            // The change closes the order and adds a write-off whose type name matches
            // EmployeeMealsPaymentTypeName in Settings.xml. That gives the employee-meal write-off
            // name, a payment time equal to CloseTime, and revision 2, while the creation time
            // stays as first written.
            Change(order, x =>
            {
                x.CloseTime = DateTime.Now;
                x.Payments = new[] { new PaymentItem { Kind = PaymentTypeKind.WriteOff, Name = "Питание персонала" } };
            });
            Assert.Equal(createTime, Data(kitchenOrder, KitchenOrderCreateTimeKey));
            Assert.Equal(order.CloseTime?.ToString("O"), Data(kitchenOrder, PaymentTimeKey));
            Assert.Equal("Оплачен", Data(kitchenOrder, OrderStatusKey));
            Assert.Equal("Еда сотрудника", Data(kitchenOrder, WriteOffNameKey));
            Assert.Equal("Питание персонала", Data(kitchenOrder, WriteOffPaymentTypeNameKey));
            Assert.Equal("2", Data(kitchenOrder, RevisionKey));
        }

        [Fact]
        public void OrderState_NothingWrittenForOldRevisionDeletedOrderOrNoNewData()
        {
            Start();
            var order = AddOrder();
            var kitchenOrder = AddKitchenOrder(order);
            // An open order with no total-screen flag still gets a status written, as an empty
            // string rather than null.
            Assert.Equal("", Data(kitchenOrder, OrderStatusKey));

            // The order is republished at its same revision 1. The test expects this update to be
            // ignored, just like the deleted order at revision 2 that follows.
            order.CloseTime = DateTime.Now;
            Front.AddOrUpdateOrder(order);
            Change(order, x => x.Status = OrderStatus.Deleted);
            Assert.Null(Data(kitchenOrder, PaymentTimeKey));
            // Revision 3 reopens the order, which gives nothing new to write. RevisionKey staying
            // at 1 shows that not even the revision is written when nothing else changed.
            Change(order, x =>
            {
                x.CloseTime = null;
                x.Status = OrderStatus.New;
            });
            Assert.Equal("1", Data(kitchenOrder, RevisionKey));
        }

        [Fact]
        public void OtherWriteOff_NamedWriteOff()
        {
            Start();
            var order = AddOrder();
            // This write-off's type name is not the configured one, so the generic write-off name
            // is expected.
            order.Payments = new[] { new PaymentItem { Kind = PaymentTypeKind.WriteOff, Name = "Представительские" } };
            var kitchenOrder = AddKitchenOrder(order);
            Assert.Equal("Списание", Data(kitchenOrder, WriteOffNameKey));
        }

        [Fact]
        public void ComboTags_SetOnItemsOfTaggedCombosFromCache()
        {
            // The untagged specification has a null KitchenTag.
            var tagged = new ComboSpecification { SourceActionId = Guid.NewGuid(), KitchenTag = "Lunch" };
            var untagged = new ComboSpecification { SourceActionId = Guid.NewGuid() };
            WriteCombos(tagged, untagged);
            Start();
            var items = new[] { new OrderItem(), new OrderItem(), new OrderItem() };
            var order = AddOrder(items);
            // Item 0 belongs to the tagged combo and item 1 to the untagged one. Item 2 belongs to
            // no combo, so only item 0 is expected to get a tag.
            order.Combos = new[] { Combo(tagged, items[0]), Combo(untagged, items[1]) };
            var kitchenOrder = AddKitchenOrder(order);

            // The tag is cut to its first three characters: "Lunch" becomes "Lun".
            Assert.Equal("Lun", ComboTag(kitchenOrder, 0));
            Assert.Null(ComboTag(kitchenOrder, 1));
            Assert.Null(ComboTag(kitchenOrder, 2));
            tagged.KitchenTag = "Dinner";
            // The file now says "Dinner", yet item 2 gets "Lun". This shows the specifications
            // come from the list cached at start, not from a fresh read.
            WriteCombos(tagged);
            Change(order, x => x.Combos = new[] { Combo(tagged, items[2]) });
            Assert.Equal("Lun", ComboTag(kitchenOrder, 2));
        }

        [Fact]
        public void ComboTags_ShortTagWholeAndHeldTagNotWrittenAgain()
        {
            var combo = new ComboSpecification { SourceActionId = Guid.NewGuid(), KitchenTag = "AB" };
            WriteCombos(combo);
            Start();
            var item = new OrderItem();
            var order = AddOrder(item);
            order.Combos = new[] { Combo(combo, item) };
            var kitchenOrder = AddKitchenOrder(order);

            // A tag shorter than three characters, such as "AB", is written whole.
            Assert.Equal("AB", ComboTag(kitchenOrder, 0));
            // The log is cleared so that the next revision shows whether the plug-in tries again
            // to add a tag the item already holds.
            Log.GetStringBuilder().Clear();
            Change(order);
            Assert.DoesNotContain("Try add to kitchen order item", Log.ToString());
        }

        /// <summary>
        /// Each item gets its own new ComboGroupIdAndName key. That class does not override Equals,
        /// so the keys are distinct by reference and ToDictionary does not throw on them.
        /// </summary>
        private static OrderCombo Combo(ComboSpecification specification, params OrderItem[] items)
        {
            return new OrderCombo { SourceActionId = specification.SourceActionId, OrderRootItemsByGroups = items.ToDictionary(x => new ComboGroupIdAndName(), x => x.Id) };
        }

        private string ComboTag(KitchenOrder kitchenOrder, int index)
        {
            // The cooking item is looked up by its order item's id. The index matches the order's
            // items because AddKitchenOrder builds cooking items in that same order. A missing tag
            // gives null.
            var data = Front.GetKitchenOrderItemAllExternalData(kitchenOrder, kitchenOrder.Items[index].BaseOrderItemId, false);
            return data.TryGetValue(ComboTagsOrderItemKey, out var value) ? value : null;
        }
    }
}
