/*
 * Holds the combo specification service settings, which startup reads from the "ComboService"
 * configuration section.
 */
namespace Resto.Front.Api.KitchenOrderUpdater
{
    public class ComboServiceOptions
    {
        public string Url { get; set; }
        public string CrmId { get; set; }
        public string Password { get; set; }
        public int CacheExpirationTimeoutInMinutes { get; set; }
    }
}
