/*
 * Socket server address and access token returned under data_socket when a payment is created.
 */
using Newtonsoft.Json;

namespace FpsRestClients.Models
{
    public class SocketData
    {
        [JsonProperty("socket_server")]
        public string SocketServer { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }
}
