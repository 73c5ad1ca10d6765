/*
 * Adds logging and retry around RestSharp execution. After their argument checks, both Execute
 * overloads time the call and turn any exception from the underlying execute into a response
 * object carrying ErrorException. They then pass the outcome to ExecuteToLog from a finally block,
 * so callers get a response rather than an exception. SafeExecute puts a Polly wait-and-retry
 * policy over the typed Execute, repeating on status 0 or a recorded exception and logging each
 * retry. ExecuteToLog masks the authentication headers and swallows its own errors, so a logging
 * problem cannot change the result returned to the caller.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Polly;
using RestSharp;
using Serilog;
using System.Net;
using System.Threading.Tasks;

namespace FpsRestClients.Extensions
{
    public static class RestClientExtensions
    {
        /// <summary>
        /// The same header names FpsAuthenticator sets; their values appear in the log as ***
        /// instead of the real keys.
        /// </summary>
        private static readonly string[] SecretHeaderNames = { "api-key", "user-token" };

        /// <summary>
        /// Execute log request
        /// </summary>
        /// <param name="client">Client</param>
        /// <param name="request">Request</param>
        /// <param name="response">Response</param>
        /// <param name="logger">logger</param>
        /// <param name="stopwatch">stopwatch</param>
        private static void ExecuteToLog(IRestClient client, IRestRequest request, IRestResponse response, ILogger logger, Stopwatch stopwatch)
        {
            try
            {
                // Builds the logged view of the request from GetOrPost parameters, header
                // parameters with secret values masked, and the first request-body value;
                // ToDictionary throws on duplicate parameter names, which lands in the catch at
                // the end and logs only that exception.
                var request4Log = new
                {
                    Resource = request.Resource,
                    BodyParameters = request.Parameters?.Where(i => i.Type == ParameterType.GetOrPost).ToDictionary(item => item.Name, item => item.Value),
                    QueryStringParameters = request.Parameters?.Where(i => i.Type == ParameterType.HttpHeader).ToDictionary(item => item.Name, item => SecretHeaderNames.Contains(item.Name) ? "***" : item.Value),
                    UrlSegmentParameters = request.Parameters?.Where(i => i.Type == ParameterType.RequestBody).ToDictionary(item => item.Name, item => item.Value)?.FirstOrDefault().Value
                };
                // Elapsed is read from a stopwatch the caller has already stopped, so time spent
                // logging is not counted.
                var response4Log = new
                {
                    Elapsed = stopwatch.Elapsed,
                    //Http code of the response
                    StatusCode = response?.StatusCode,
                    //Content of the response
                    Content = response?.Content,
                    //Description of the error, if the execution was unsuccessful
                    ErrorMessage = response?.ErrorMessage,
                    //Address from which we received response
                    ResponseUri = response?.ResponseUri
                };
                // Null means no response object exists at all, so only the method and path are
                // logged.
                if (response == null)
                {
                    logger?.Error("{Method} {AbsolutePath} failed.", request.Method, client.BuildUri(request).AbsolutePath);
                }
                else if (response.ErrorException != null || !response.IsSuccessful)
                {
                    // Only an exact TaskCanceledException is logged as a timeout, without the
                    // request and response dumps; derived exception types take the general branch
                    // below.
                    if (response.ErrorException?.GetType() == typeof(TaskCanceledException))
                    {
                        logger.Error("{Method} {AbsolutePath} failed: Response timed out.", request.Method, client.BuildUri(request).AbsolutePath);
                    }
                    else
                    {
                        logger.Error(response.ErrorException, "{Method} {AbsolutePath} failed.\n{@Request}\n{@Response}",
                                    request.Method, client.BuildUri(request).AbsolutePath, request4Log, response4Log);
                    }
                }
                else
                {
                    // Successful calls are logged at Information level with the same request and
                    // response dumps.
                    logger?.Information(response.ErrorException, "{Method} {AbsolutePath}\n{@Request}\n{@Response}",
                                        request.Method, client.BuildUri(request).AbsolutePath, request4Log, response4Log);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or writing the log entry ends here and is not
                // rethrown.
                logger?.Error(ex, ex.Message);
            }
        }

        public static IRestResponse<T> Execute<T>(this IRestClient client, IRestRequest request, ILogger logger)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Declared outside the try so the finally block can log whatever was assigned.
            IRestResponse<T> response = null;

            var stopwatch = Stopwatch.StartNew();

            try
            {
                // The assignment inside the return sets response before finally runs; without it
                // ExecuteToLog would see null and take the bare failure branch.
                return response = client.Execute<T>(request);
            }
            catch (Exception exception)
            {
                // This constructed response has StatusCode 0 and null Data, which SafeExecute's
                // policy treats as retryable.
                return response = new RestResponse<T>
                {
                    ErrorException = exception,
                    ErrorMessage = exception.Message
                };
            }
            finally
            {
                stopwatch.Stop();
                ExecuteToLog(client, request, response, logger, stopwatch);
            }
        }

        /// <summary>
        /// Untyped counterpart of the generic Execute with the same argument checks, exception
        /// capture and logging steps.
        /// </summary>
        public static IRestResponse Execute(this IRestClient client, IRestRequest request, ILogger logger)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            IRestResponse response = null;

            var stopwatch = Stopwatch.StartNew();

            try
            {
                return response = client.Execute(request);
            }
            catch (Exception exception)
            {
                return response = new RestResponse
                {
                    ErrorException = exception,
                    ErrorMessage = exception.Message
                };
            }
            finally
            {
                stopwatch.Stop();
                ExecuteToLog(client, request, response, logger, stopwatch);
            }
        }

        /// <summary>
        /// Retries by inspecting results, not exceptions, because the inner Execute already turns
        /// exceptions into responses. With the defaults, 5 retries 1 second apart give up to 6
        /// attempts; Return passes 3 and 0 for up to 4 back-to-back attempts. When the retries run
        /// out, the last response is returned as it is.
        /// </summary>
        public static IRestResponse<T> SafeExecute<T>(this IRestClient client, IRestRequest request, ILogger logger, int retryCount = 5, int sleepSeconds = 1)
        {
            // request is not checked here; a null request makes the inner Execute throw
            // ArgumentNullException, which the policy does not handle, so it propagates.
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            // Status 0 covers calls where no HTTP reply arrived, including the responses built
            // from caught exceptions.
            return Policy
                .HandleResult<IRestResponse<T>>(item => item.StatusCode == 0)
                .OrResult(item => item.ErrorException != null)
                .WaitAndRetry(retryCount, item => TimeSpan.FromSeconds(sleepSeconds), (restResponse, timeSpan, retryNumber, context) =>
                {
                    // Each attempt is also logged by Execute itself, so a retried call produces
                    // one Execute entry per attempt plus one of these lines per retry.
                    logger.Information("Request failed. HttpStatusCode={StatusCode}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. Uri={ResponseUri}; RequestResponse={Content}",
                        restResponse.Result.StatusCode,
                        timeSpan,
                        retryNumber,
                        restResponse.Result.ResponseUri,
                        restResponse.Result.Content);
                })
                .Execute(() => client.Execute<T>(request, logger));
        }
    }
}
