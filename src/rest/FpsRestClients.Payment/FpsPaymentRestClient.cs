/*
 * Wraps the FPS payment endpoints: create, cancel, return and status check. Each method builds a
 * RestSharp request against a fixed relative path and runs it through the logging Execute
 * extension, or the retrying SafeExecute extension for Return. It hands back the deserialized
 * body. Exceptions that reach a method's catch are logged and turned into a response object with
 * Code set to Error and the exception text in Error, so callers get a result object instead of an
 * exception. Server, keys and the default timeout are fixed into the client at construction, while
 * PayLifetimeInSecond and PosKey are read from Settings on every Create call.
 */
using System;
using System.Collections.Generic;
using FpsRestClients.Extensions;
using FpsRestClients.Models;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;

namespace FpsRestClients.Payment
{
    public class FpsPaymentRestClient : IFpsPaymentRestClient
    {
        /// <summary>
        /// Paths are relative to Settings.Server, which the constructor sets as BaseUrl.
        /// </summary>
        private const string PaymentCreatePath = "api/s1/operation/create";
        private const string PaymentCancelPath = "api/s1/operation/cancel";
        private const string PaymentReturnPath = "api/s1/operation/return";
        private const string PaymentCheckStatusPath = "api/s1/operation/result";

        public ILogger Logger { get; set; }
        /// <summary>
        /// Settable, and each method reads it at call time, so a replacement client is used from
        /// the next call on.
        /// </summary>
        public IRestClient RestClient { get; set; }
        public FpsSettings Settings { get; }

        public FpsPaymentRestClient(ILogger logger, FpsSettings settings)
        {
            Logger = logger;
            Settings = settings;
            // Newtonsoft serialization makes the models' JsonProperty names apply both to request
            // bodies and to parsed responses.
            RestClient = new RestClient().UseNewtonsoftJson();
            RestClient.BaseUrl = Settings.Server;
            RestClient.Authenticator = new FpsAuthenticator(Settings.ApiKey, Settings.UserToken);
            // TimeSpan of 3 seconds gives 3000 ms; this is the default for every request on this
            // client, and CheckPayment overrides it for its own request.
            RestClient.Timeout = (int)TimeSpan.FromSeconds(3).TotalMilliseconds;
            // This is a process-wide static setting, so it affects every HTTP connection in the
            // application, not only this client.
            System.Net.ServicePointManager.UseNagleAlgorithm = false;
        }
        /// <summary>
        /// Создать операцию оплаты
        /// </summary>
        /// <param name="cost">Стоимость</param>
        /// <param name="items"></param>
        /// <returns></returns>
        public FpsCreateResponse Create(decimal cost, List<OrderItem> items)
        {
            try
            {
                // The anonymous object's property names become the JSON keys, and each element of
                // items is serialized with OrderItem's title, amount and price keys.
                IRestRequest request = new RestRequest
                {
                    Resource = PaymentCreatePath,
                    Method = Method.POST
                }.AddJsonBody(new
                {
                    cost,
                    paylifetime = Settings.PayLifetimeInSecond,
                    items,
                    pos = Settings.PosKey
                });
                // The Execute extension catches transport exceptions and returns them inside the
                // response, so the catch below is reached by exceptions raised outside it, such as
                // ArgumentNullException when RestClient is null.
                var response = RestClient.Execute<FpsCreateResponse>(request, Logger);
                return response.Data;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "При создании оерации оплаты произошел сбой: {ExMessage}",exception.Message);
                // CodeError stays None because a local failure has no server error code.
                return new FpsCreateResponse
                {
                    Code = FpsResponseCode.Error,
                    CodeError = FpsResponseCodeError.None,
                    Error = exception.Message
                };
            }
        }
        /// <summary>
        /// Отменить последнюю операцию операцию
        /// </summary>
        public FpsCancelResponse Cancel()
        {
            try
            {
                IRestRequest request = new RestRequest
                {
                    Resource = PaymentCancelPath,
                    Method = Method.POST
                };
                // No body is sent; the request carries only the authentication headers.
                var response = RestClient.Execute<FpsCancelResponse>(request, Logger);
                return response.Data;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "при отмене последней операции произошел сбой: {ExMessage}", exception.Message);
                return new FpsCancelResponse
                {
                    Code = FpsResponseCode.Error,
                    CodeError = FpsResponseCodeError.None,
                    Error = exception.Message
                };
            }
        }
        /// <summary>
        /// Return funds for a paid operation
        /// </summary>
        /// <param name="saleToken">Токен операции</param>
        /// <returns></returns>
        public FpsReturnResponse Return(string saleToken)
        {
            try
            {
                IRestRequest request = new RestRequest
                {
                    Resource = PaymentReturnPath,
                    Method = Method.POST
                }.AddJsonBody(new { sale_token = saleToken });  
                // Retried up to 3 more times with a 0-second wait when no HTTP status came back or
                // an exception was recorded, so at most 4 attempts reach the server; the other
                // methods make a single attempt.
                var response = RestClient.SafeExecute<FpsReturnResponse>(request, Logger, 3, 0);
                return response.Data;

            }
            catch (Exception exception)
            {
                Logger.Error(exception, "При возврате средств за оплаченную операцию произошел сбой: {ExMessage}", exception.Message);
                return new FpsReturnResponse
                {
                    Code = FpsResponseCode.Error,
                    CodeError = FpsResponseCodeError.None,
                    Error = exception.Message
                };
            }
        }
        /// <summary>
        /// Проверить статус платежа по sale_token
        /// Если в течение 10 секунд не удалось определить статус операции, 
        /// то endpoint возарщает код ответа - 0 (Error)
        /// код ошибки - 205 (Запрошенная операция находится на обработке, повторите запрос позднее)
        /// </summary>
        /// <param name="saleToken">Токен операции</param>
        /// <returns></returns>
        public FpsCheckPaymentResponse CheckPayment(string saleToken)
        {
            try
            {
                // sale_token travels in the query string of the GET, and the 15-second Timeout
                // replaces the client's 3-second default for this request only, leaving room for
                // the server's wait described above.
                IRestRequest request = new RestRequest
                {
                    Resource = PaymentCheckStatusPath,
                    Method = Method.GET,
                    Timeout = (int)TimeSpan.FromSeconds(15).TotalMilliseconds
                }.AddQueryParameter("sale_token", saleToken);
                var response = RestClient.Execute<FpsCheckPaymentResponse>(request, Logger);
                return response.Data;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "При проверки статуса платежа произошел сбой: {ExMessage}", exception.Message);
                return new FpsCheckPaymentResponse
                {
                    Code = FpsResponseCode.Error,
                    CodeError = FpsResponseCodeError.None,
                    Error = exception.Message
                };
            }
        }
    }
}
