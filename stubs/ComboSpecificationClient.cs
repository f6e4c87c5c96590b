// Stand-in for the combo service's client (Resto.Front.Api.Integration.Combo), which no registry serves:
// it downloads the JSON array of combo specifications found at its url, an http: or a file: address.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Resto.Front.Api.Integration.Combo.Common;

namespace Resto.Front.Api.Integration.Combo
{
    public interface IComboSpecificationClient
    {
        IReadOnlyList<ComboSpecification> GetCombos();
    }

    public sealed class ComboSpecificationClient : IComboSpecificationClient
    {
        private readonly Uri _url;
        private readonly NetworkCredential _credential;

        public ComboSpecificationClient(Uri url, string crmId, string password)
        {
            _url = url ?? throw new ArgumentNullException(nameof(url));
            _credential = new NetworkCredential(crmId, password);
        }

        public IReadOnlyList<ComboSpecification> GetCombos()
        {
            using (var client = new WebClient { Credentials = _credential, Encoding = Encoding.UTF8 })
            {
                return JsonConvert.DeserializeObject<List<ComboSpecification>>(client.DownloadString(_url));
            }
        }
    }
}

namespace Resto.Front.Api.Integration.Combo.Common
{
    public sealed class ComboSpecification
    {
        public Guid SourceActionId { get; set; }
        public string KitchenTag { get; set; }
    }
}
