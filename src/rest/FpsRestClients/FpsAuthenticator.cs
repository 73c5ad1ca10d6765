/*
 * Puts the api-key and user-token headers, with values captured at construction, on each request
 * the client executes.
 */
using RestSharp;
using RestSharp.Authenticators;

namespace FpsRestClients
{
    public class FpsAuthenticator : IAuthenticator
    {
        private const string ApiKeyHeaderName = "api-key";
        private const string UserTokenHeaderName = "user-token";
        private readonly string ApiKey;
        private readonly string UserToken;
        public FpsAuthenticator(string apiKey, string userToken)
        {
            ApiKey = apiKey;
            UserToken = userToken;
        }
        public void Authenticate(IRestClient client, IRestRequest request)
        {
            // AddOrUpdateHeader replaces an existing value, so a request executed again by
            // SafeExecute's retries keeps one copy of each header; a null request is skipped.
            request?.AddOrUpdateHeader(ApiKeyHeaderName, ApiKey).AddOrUpdateHeader(UserTokenHeaderName, UserToken);
        }
    }
}
