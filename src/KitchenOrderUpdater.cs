/*
 * Starts the plugin by reading Settings.xml from the plugin assembly's folder. When PluginEnabled
 * parses as true, it builds the combo specification client and its cached provider, then registers
 * an order updater whose lifetime is tied to the plugin's. Otherwise it asks the host to shut the
 * plugin down. Startup failures are not rethrown; they go to the plugin log and to the event log
 * if its writer was already created.
 */
using System;
using System.IO;
using System.Reflection;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Integration.Combo;
using Resto.Front.Api.KitchenOrderUpdater;
using Newtonsoft.Json;

namespace Resto.Front.Api.KitchenOrderUpdater
{
    [PluginLicenseModuleId(21059701)]
    public sealed class KitchenOrderUpdater : DisposableImpl, IFrontPlugin
    {
        public KitchenOrderUpdater()
        {
            // Declared outside the try so the catch can reach it; it stays null if the failure
            // comes before it is built, hence the null-conditional call.
            EventLogWritter.EventViewerLogWritter eventViewerLogWritter = null;

            try
            {
                PluginContext.Log.Info($"Starting {nameof(KitchenOrderUpdater)}...");
                var configPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? throw new InvalidOperationException(), "Settings.xml");
                var configProvider = new CalvaraConfigurationProvider(configPath);

                // A missing or unparsable value leaves isPluginEnabled false, so the plugin shuts
                // down instead of failing.
                bool.TryParse(configProvider.GetValue("PluginEnabled"), out var isPluginEnabled);
                var journalName = configProvider.GetValue("JournalName");
                eventViewerLogWritter = new EventLogWritter.EventViewerLogWritter(configProvider.GetValue("SourceName"), journalName);

                if (isPluginEnabled)
                {
                    var comboOptions = configProvider.GetSection<ComboServiceOptions>("ComboService");
                    var comboSpecClient = new ComboSpecificationClient(new Uri(comboOptions.Url), comboOptions.CrmId, comboOptions.Password);
                    var comboSpecProvider = new ComboSpecificationProvider(PluginContext.Log, comboSpecClient, comboOptions.CacheExpirationTimeoutInMinutes);

                    var employeeMealsPaymentTypeName = configProvider.GetValue("EmployeeMealsPaymentTypeName");
                    var externalDataKeys = new ExternalDataKeys(employeeMealsPaymentTypeName);
                    PluginContext.Log.Info(JsonConvert.SerializeObject(externalDataKeys, Formatting.Indented));

                    // Adding the updater to Resources means it is disposed together with the
                    // plugin.
                    Resources.Add(new KitchenOrderDataExternalDataUpdater(
                        PluginContext.Operations,
                        PluginContext.Log,
                        comboSpecProvider,
                        externalDataKeys,
                        new UpdateContextFactory(PluginContext.Log)));

                    PluginContext.Log.InfoFormat("'{0}' started success.", nameof(KitchenOrderUpdater));
                }
                else
                {
                    PluginContext.Shutdown($"Shutdown by parameter: PluginEnabled '{isPluginEnabled}'");
                }
            }
            catch (Exception ex)
            {
                eventViewerLogWritter?.WriteError(ex.ToString());
                PluginContext.Log.Error(ex.ToString());
            }
        }
    }
}
