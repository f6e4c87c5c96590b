// Does iikoFront's part for KitchenOrderUpdater with the in-memory front from stubs/:
// sets the plug-in up, loads it, and drives one order and its kitchen order through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Integration.Combo.Common;
using Resto.Front.Api.KitchenOrderUpdater;
using Resto.Front.Api.Stubs;

namespace Example
{
    /// <summary>
    /// Plays the host in one process: writes the configuration files, starts the plug-in on the
    /// in-memory front, then feeds it an order and prints the resulting external data.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // 1. As an installer would: the combos file, and the plug-in's Settings.xml pointed at it.
            var pluginDirectory = Path.GetDirectoryName(typeof(KitchenOrderUpdater).Assembly.Location);
            // The combos file is written next to the plug-in assembly, and that same directory
            // must already hold the Settings.xml loaded below.
            var combosPath = Path.Combine(pluginDirectory, "combos.json");
            // Both specifications get fresh ids, but only the first has a kitchen tag, and only
            // the first is referenced by the order's combo further down.
            var tagged = new ComboSpecification { SourceActionId = Guid.NewGuid(), KitchenTag = "Lunch" };
            var untagged = new ComboSpecification { SourceActionId = Guid.NewGuid() };
            File.WriteAllText(combosPath, JsonConvert.SerializeObject(new[] { tagged, untagged }));
            var settingsPath = Path.Combine(pluginDirectory, "Settings.xml");
            var settings = XDocument.Load(settingsPath);
            var url = settings.Descendants("Param").Single(x => x.Attribute("name")?.Value == "Url");
            // Uri turns the local path into an absolute file URI, so the Url setting points at the
            // file written above.
            url.SetAttributeValue("value", new Uri(combosPath).AbsoluteUri);
            settings.Save(settingsPath);
            // Single throws unless exactly one Param has this name, and a missing value attribute
            // yields null here.
            var employeeMeals = settings.Descendants("Param")
                .Single(x => x.Attribute("name")?.Value == "EmployeeMealsPaymentTypeName").Attribute("value")?.Value;

            // 2. The front hands the plug-in its context and creates it.
            var front = new InMemoryFront();
            // The same in-memory front fills both front roles the call takes, and this runs before
            // the plug-in is constructed on the next line.
            PluginContext.Initialize(new ConsoleLog(), front, front);
            var plugin = new KitchenOrderUpdater();

            // 3. A cashier's order, then the kitchen order for it.
            var printTime = DateTime.Now;
            // All three items share one print time, and the third is marked deleted, so the run
            // puts a deleted line next to live ones.
            var items = new[]
            {
                new OrderItem { PrintTime = printTime },
                new OrderItem { PrintTime = printTime },
                new OrderItem { PrintTime = printTime, Deleted = true },
            };
            var order = new Order
            {
                Number = 1,
                Revision = 1,
                Items = items,
                Combos = new[]
                {
                    new OrderCombo
                    {
                        // Links this combo to the tagged specification, with the first item as its
                        // root.
                        SourceActionId = tagged.SourceActionId,
                        OrderRootItemsByGroups = new Dictionary<ComboGroupIdAndName, Guid> { { new ComboGroupIdAndName(), items[0].Id } },
                    },
                },
            };
            // External data is stored before the order is added, so it is already there when the
            // front takes the order in.
            front.SetExternalData(order.Id, "ORDER_TOTAL_SCREEN", new ExternalDataItem("true", false));
            front.SetExternalData(order.Id, "ORDER_CASH_NUMBER", new ExternalDataItem("3", false));
            front.SetExternalData(order.Id, "SaveTime", new ExternalDataItem(DateTime.Now.ToString("O"), false));
            front.AddOrUpdateOrder(order);
            // There is one cooking item per order item, the deleted one included, and each points
            // back through BaseOrderItemId.
            var kitchenOrder = new KitchenOrder
            {
                Number = 1,
                BaseOrderId = order.Id,
                Items = items.Select(x => new KitchenOrderCookingItem { BaseOrderItemId = x.Id }).ToArray(),
            };
            front.AddOrUpdateKitchenOrder(kitchenOrder);

            // 4. What the kitchen screens now read.
            Print("Kitchen order", front.GetExternalData(kitchenOrder.Id));
            foreach (var cookingItem in kitchenOrder.Items)
            {
                Print($"Cooking item {cookingItem.Id}", front.GetExternalData(cookingItem.Id));
            }

            // 5. The order is closed and paid by the employee meals write-off.
            order.Revision = 2;
            order.CloseTime = DateTime.Now;
            order.Status = OrderStatus.Closed;
            // The payment name is the value read from Settings.xml, so it matches the configured
            // employee meals type.
            order.Payments = new[] { new PaymentItem { Kind = PaymentTypeKind.WriteOff, Name = employeeMeals } };
            // The same order object goes back to the front with its raised revision, closed status
            // and the payment.
            front.AddOrUpdateOrder(order);
            Print("Kitchen order after payment", front.GetExternalData(kitchenOrder.Id));

            // 6. iikoFront stops the plug-in.
            plugin.Dispose();
        }

        /// <summary>
        /// Writes the title line, then each entry indented; an empty dictionary prints only the
        /// title.
        /// </summary>
        private static void Print(string title, IReadOnlyDictionary<string, string> externalData)
        {
            Console.WriteLine($"--- {title}");
            foreach (var item in externalData)
            {
                Console.WriteLine($"    {item.Key} = {item.Value}");
            }
        }
    }
}
