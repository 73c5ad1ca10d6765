/*
 * One cash register entry, mapping the JSON keys name, key and active to PosName, PosKey and
 * IsEnabled, on top of the shared response code fields.
 */
using Newtonsoft.Json;

namespace FpsRestClients.Models
{
    /// <summary>
    /// Pos cachier response model
    /// </summary>
    public class FpsPosResponse : FpsResponseBase
    {
        [JsonProperty(PropertyName = "name")]
        public string PosName { get; set; }
        [JsonProperty(PropertyName = "key")]
        public string PosKey { get; set; }
        [JsonProperty(PropertyName = "active")]
        public bool IsEnabled { get; set; }
    }
}
