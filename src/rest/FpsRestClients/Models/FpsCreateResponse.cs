/*
 * Create response: the QR key, the sale_token later passed to Return and CheckPayment, and the
 * socket connection data.
 */
using Newtonsoft.Json;

namespace FpsRestClients.Models
{
    public class FpsCreateResponse : FpsResponseBase
    {
        [JsonProperty("qrKey")]
        public string QrKey { get; set; }

        [JsonProperty("sale_token")]
        public string SaleToken { get; set; }

        [JsonProperty("data_socket")]
        public SocketData DataSocket { get; set; }
    }
}
