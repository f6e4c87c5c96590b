/*
 * Base class for the plug-in tests, playing the host's part for each test instance. It sends the
 * console to Log and Errors, points PluginContext at a fresh InMemoryFront, and clears the combo
 * list cached by an earlier test. Dispose undoes all of this and writes the shipped Settings.xml
 * back. The helpers edit the Settings.xml that sits beside the plug-in's assembly, point the Url
 * setting at a combo file, and add or change orders through the front, so that its notifications
 * reach a plug-in that has been started.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Xml.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Integration.Combo.Common;
using Resto.Front.Api.KitchenOrderUpdater;
using Resto.Front.Api.Stubs;

namespace Tests
{
    /// <summary>Plays iikoFront's part: the in-memory front in <see cref="PluginContext"/>, the plug-in's Settings.xml, its console.</summary>
    public abstract class PluginTest : IDisposable
    {
        protected static readonly string PluginDirectory = Path.GetDirectoryName(typeof(KitchenOrderUpdater).Assembly.Location);
        protected static readonly string SettingsPath = Path.Combine(PluginDirectory, "Settings.xml");
        /// <summary>
        /// The file is read before any test edits it, so Dispose can restore its shipped text.
        /// </summary>
        private readonly string _shippedSettings = File.ReadAllText(SettingsPath);
        private readonly TextWriter _out = Console.Out;
        private readonly TextWriter _error = Console.Error;
        protected readonly InMemoryFront Front = new InMemoryFront();
        /// <summary>
        /// ConsoleLog writes to standard output, which ends up here.
        /// </summary>
        protected readonly StringWriter Log = new StringWriter();
        /// <summary>
        /// The event-log writer writes to standard error, which ends up here.
        /// </summary>
        protected readonly StringWriter Errors = new StringWriter();
        /// <summary>
        /// This holds only the plug-in started last, and Dispose disposes only that one.
        /// </summary>
        protected KitchenOrderUpdater Plugin;

        protected PluginTest()
        {
            Console.SetOut(Log);
            Console.SetError(Errors);
            // Front serves as both the operation service and the notification service. Initialize
            // also clears any ShutdownReason left by a previous test.
            PluginContext.Initialize(new ConsoleLog(), Front, Front);
            // MemoryCache.Default is shared by the whole process, so a cached combo list would
            // otherwise carry over from one test to the next.
            MemoryCache.Default.Remove("KOU.ComboServiceCachedCombos");
        }

        public void Dispose()
        {
            // Plugin is null in tests that never call Start.
            Plugin?.Dispose();
            Console.SetOut(_out);
            Console.SetError(_error);
            // This restores the settings even when a test removed a parameter or deleted the file.
            File.WriteAllText(SettingsPath, _shippedSettings);
        }

        /// <summary>
        /// Each call creates a new plug-in and replaces the reference to any earlier one.
        /// </summary>
        protected void Start() => Plugin = new KitchenOrderUpdater();

        /// <summary>Sets a parameter of Settings.xml, or removes it when the value is null.</summary>
        protected static void SetSetting(string name, string value)
        {
            var settings = XDocument.Load(SettingsPath);
            // Single throws unless the name appears exactly once anywhere in the document,
            // sections included. A parameter that has already been removed cannot be set again
            // within the same test.
            var param = settings.Descendants("Param").Single(x => x.Attribute("name")?.Value == name);
            if (value is null)
            {
                param.Remove();
            }
            else
            {
                param.SetAttributeValue("value", value);
            }
            settings.Save(SettingsPath);
        }

        protected static void WriteCombos(params ComboSpecification[] combos)
        {
            var path = Path.Combine(PluginDirectory, "combos.json");
            File.WriteAllText(path, JsonConvert.SerializeObject(combos));
            // The Url parameter gets the file's absolute file: URI, which the combo client
            // downloads like an http: address.
            SetSetting("Url", new Uri(path).AbsoluteUri);
        }

        protected Order AddOrder(params OrderItem[] items)
        {
            // Orders start at revision 1, so the first Change publishes revision 2.
            var order = new Order { Number = 1, Revision = 1, Items = items };
            Front.AddOrUpdateOrder(order);
            return order;
        }

        protected KitchenOrder AddKitchenOrder(Order order)
        {
            var kitchenOrder = new KitchenOrder
            {
                BaseOrderId = order.Id,
                Items = order.Items.Cast<OrderItem>().Select(x => new KitchenOrderCookingItem { BaseOrderItemId = x.Id }).ToArray(),
            };
            Front.AddOrUpdateKitchenOrder(kitchenOrder);
            return kitchenOrder;
        }

        /// <summary>Changes the order at its next revision.</summary>
        protected void Change(Order order, Action<Order> change = null)
        {
            // The change is applied before the revision rises and the front publishes the update.
            // With no change given, only the revision moves.
            change?.Invoke(order);
            order.Revision++;
            Front.AddOrUpdateOrder(order);
        }

        /// <summary>
        /// The data is stored as non-public.
        /// </summary>
        protected void SetOrderData(Order order, string key, string value) =>
            Front.SetExternalData(order.Id, key, new ExternalDataItem(value, false));

        /// <summary>
        /// This gives null when the key was never written on the kitchen order.
        /// </summary>
        protected string Data(KitchenOrder kitchenOrder, string key) => Front.TryGetKitchenOrderExternalDataByKey(kitchenOrder, key);
    }
}
