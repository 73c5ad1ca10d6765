/*
 * Lists and creates cash registers on the FPS service through the same authenticated, logging
 * RestSharp setup as the payment client. Each method treats a non-successful HTTP result as an
 * exception whose message is the response body. It logs that exception and falls back to an empty
 * list or null instead of throwing.
 */
using Serilog;
using System;
using System.Collections.Generic;
using FpsRestClients.Extensions;
using FpsRestClients.Models;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;

namespace FpsRestClients.Pos
{
    /// <summary>
    /// Клиент для запросов по кассам
    /// </summary>
    public class FpsPosRestClient : IFpsPosRestClient
    {
        /// <summary>
        /// Configured once in the constructor and held read-only, unlike the payment client's
        /// settable RestClient.
        /// </summary>
        private readonly IRestClient _client;
        private readonly ILogger _logger;
        private const string PosListPath = "api/s1/accounts";
        private const string PosCreatePath = "api/s1/account/create";
        public FpsPosRestClient(ILogger logger, FpsSettings settings)
        {
            _logger = logger;
            _client = new RestClient().UseNewtonsoftJson();
            _client.BaseUrl = settings.Server;
            _client.Authenticator = new FpsAuthenticator(settings.ApiKey, settings.UserToken);
            _client.Timeout = (int)TimeSpan.FromSeconds(3).TotalMilliseconds;
            // Process-wide static flag, shared with anything else making HTTP calls in the same
            // process.
            System.Net.ServicePointManager.UseNagleAlgorithm = false;
        }
        /// <summary>
        /// Получить список интернет касс
        /// </summary>
        /// <returns></returns>
        public List<FpsPosResponse> GetPosList()
        {
            try
            {
                IRestRequest request = new RestRequest
                {
                    Resource = PosListPath,
                    Method = Method.GET
                };
                var response = _client.Execute<List<FpsPosResponse>>(request, _logger);
                // Throwing here sends HTTP errors down the same log-and-fallback path as
                // exceptions, with the response content as the message.
                if (!response.IsSuccessful) throw new Exception(response.Content);
                return response.Data;
            }
            catch (Exception exception)
            {
                _logger?.Error(exception, "При запросе списка касс произошел сбой: {ExMessage}", exception.Message);
            }
            // Reached only after the catch, so callers get an empty list on failure and must not
            // expect an exception.
            return new List<FpsPosResponse>();
        }
        /// <summary>
        /// Создать кассу
        /// </summary>
        /// <param name="posName">Имя кассы</param>
        /// <returns></returns>
        public FpsPosResponse CreatePost(string posName)
        {
            try
            {
                // The body holds a single name property with the given register name.
                IRestRequest request = new RestRequest
                {
                    Resource = PosCreatePath,
                    Method = Method.POST
                }.AddJsonBody(new { name = posName });
                var response = _client.Execute<FpsPosResponse>(request, _logger);
                if (!response.IsSuccessful) throw new Exception(response.Content);
                return response.Data;
            }
            catch (Exception exception)
            {
                _logger?.Error(exception, "При запросе создания кассы произошел сбой: {ExMessage}", exception.Message);
            }
            // Null signals a failure; the cause is recorded only in the log.
            return null;
        }
    }
}
