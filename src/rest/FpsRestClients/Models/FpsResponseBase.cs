/*
 * Code, error code and message shared by every response model; the payment client fills them
 * itself when it catches a local exception.
 */
using Newtonsoft.Json;

namespace FpsRestClients.Models
{
    public class FpsResponseBase
    {
        [JsonProperty("code")]
        public FpsResponseCode Code { get; set; }

        [JsonProperty("CodeError")]
        public FpsResponseCodeError CodeError { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
