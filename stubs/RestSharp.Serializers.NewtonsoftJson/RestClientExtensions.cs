// Stand-in for the RestSharp.Serializers.NewtonsoftJson package: NuGet serves it only for RestSharp 108,
// which lacks the RestSharp 106 API that the clients use. It plugs Newtonsoft.Json into a RestSharp 106 client.
using Newtonsoft.Json;
using RestSharp.Serialization;

namespace RestSharp.Serializers.NewtonsoftJson
{
    public static class RestClientExtensions
    {
        /// <summary>
        /// Serialize request bodies and deserialize responses of the client with Newtonsoft.Json
        /// </summary>
        public static IRestClient UseNewtonsoftJson(this IRestClient client) => client.UseSerializer(() => new JsonNetSerializer());
    }

    public class JsonNetSerializer : IRestSerializer
    {
        public string[] SupportedContentTypes { get; } = { "application/json", "text/json", "text/x-json", "text/javascript", "*+json" };

        public DataFormat DataFormat => DataFormat.Json;

        public string ContentType { get; set; } = "application/json";

        public string Serialize(object obj) => JsonConvert.SerializeObject(obj);

        public string Serialize(Parameter parameter) => Serialize(parameter.Value);

        public T Deserialize<T>(IRestResponse response) => JsonConvert.DeserializeObject<T>(response.Content);
    }
}
