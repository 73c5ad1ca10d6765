// Stand-in for the FPS payment server, which cannot be had here: an in-memory HttpListener program
// that answers the paths FpsRestClients call, so that the clients can run. It never reports a payment.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;

namespace FpsServer
{
    public class FpsServerStub : IDisposable
    {
        /// <summary>Operation statuses of this stand-in</summary>
        public const short AwaitingPayment = 1, Cancelled = 2, Returned = 3;

        private class Operation
        {
            public string SaleToken;
            public decimal Cost;
            public JsonElement Items;
            public short Status = AwaitingPayment;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url, _apiKey, _userToken;
        private readonly List<(string Name, string Key)> _accounts = new();
        private readonly List<Operation> _operations = new();

        public FpsServerStub(string url, string apiKey, string userToken)
        {
            _url = url.TrimEnd('/') + "/";
            _apiKey = apiKey;
            _userToken = userToken;
            _listener.Prefixes.Add(_url);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Close();

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                var request = context.Request;
                (int status, object body) answer;
                try
                {
                    answer = request.Headers["api-key"] != _apiKey || request.Headers["user-token"] != _userToken
                        ? Error(401, 401, "invalid api-key or user-token")
                        : Route(request);
                }
                catch (Exception exception) when (exception is JsonException || exception is KeyNotFoundException || exception is InvalidOperationException)
                {
                    answer = Error(400, 403, "invalid request parameters");
                }
                context.Response.StatusCode = answer.status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(JsonSerializer.SerializeToUtf8Bytes(answer.body));
                context.Response.Close();
            }
        }

        private (int, object) Route(HttpListenerRequest request)
        {
            switch (request.HttpMethod + " " + request.Url.AbsolutePath)
            {
                case "GET /api/s1/accounts":
                    return (200, _accounts.Select(AccountJson).ToList());
                case "POST /api/s1/account/create":
                {
                    var name = Body(request).GetProperty("name").GetString();
                    if (string.IsNullOrEmpty(name)) return Error(400, 403, "name is empty");
                    var account = (Name: name, Key: Guid.NewGuid().ToString());
                    _accounts.Add(account);
                    return (200, AccountJson(account));
                }
                case "POST /api/s1/operation/create":
                {
                    var body = Body(request);
                    var pos = body.GetProperty("pos").GetString();
                    if (_accounts.All(a => a.Key != pos)) return Error(400, 411, "pos not found");
                    var operation = new Operation { SaleToken = Guid.NewGuid().ToString(), Cost = body.GetProperty("cost").GetDecimal(), Items = body.GetProperty("items") };
                    _operations.Add(operation);
                    var socket = new { socket_server = "ws" + _url.Substring(4) + "socket", access_token = Guid.NewGuid().ToString() };
                    return (200, new { code = 1, qrKey = Guid.NewGuid().ToString(), sale_token = operation.SaleToken, data_socket = socket });
                }
                case "GET /api/s1/operation/result":
                {
                    var operation = Find(request.QueryString["sale_token"]);
                    if (operation == null) return Error(400, 101, "operation not found");
                    var dataPay = new { start_cost = operation.Cost, cost = operation.Cost, total_cost = operation.Cost };
                    var result = operation.Status == AwaitingPayment ? (bool?)null : false;
                    return (200, new { code = 1, sale_token = operation.SaleToken, status = operation.Status, result, data_pay = dataPay });
                }
                case "POST /api/s1/operation/cancel":
                {
                    var operation = _operations.LastOrDefault(o => o.Status == AwaitingPayment);
                    if (operation == null) return Error(400, 101, "no operation awaits payment");
                    operation.Status = Cancelled;
                    return (200, new { code = 1 });
                }
                case "POST /api/s1/operation/return":
                {
                    var operation = Find(Body(request).GetProperty("sale_token").GetString());
                    if (operation == null) return Error(400, 101, "operation not found");
                    if (operation.Status == Returned) return Error(400, 103, "operation already returned");
                    operation.Status = Returned;
                    return (200, new { code = 1 });
                }
                default:
                    return Error(404, 0, "unknown path");
            }
        }

        private static object AccountJson((string Name, string Key) account) => new { code = 1, name = account.Name, key = account.Key, active = true };

        private static (int, object) Error(int status, int codeError, string error) => (status, new { code = 0, CodeError = codeError, error });

        private static JsonElement Body(HttpListenerRequest request) => JsonSerializer.Deserialize<JsonElement>(request.InputStream);

        private Operation Find(string saleToken) => _operations.FirstOrDefault(o => o.SaleToken == saleToken);
    }

    public static class Program
    {
        /// <summary>Runs the stand-in until stopped: FpsServer URL API_KEY USER_TOKEN</summary>
        public static void Main(string[] args)
        {
            using var server = new FpsServerStub(args[0], args[1], args[2]);
            server.Start();
            Console.WriteLine($"FPS server stand-in listening on {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
