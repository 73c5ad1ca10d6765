/*
 * Tests the FPS POS and payment clients against FpsServerStub on a loopback port, with the test
 * class itself acting as the Serilog sink that collects their log events. xUnit builds a new
 * instance for each test, so each test gets its own port, settings, server and event list. Tests
 * that need the server start it themselves; two tests start none, so their requests fail in
 * transport. StartServerWithPos starts the server and stores a new account's key in the shared
 * settings before the payment client is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FpsRestClients.Extensions;
using FpsRestClients.Models;
using FpsRestClients.Payment;
using FpsRestClients.Pos;
using FpsServer;
using RestSharp;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace FpsRestClients.Tests
{
    public class FpsClientsTests : IDisposable, ILogEventSink
    {
        /// <summary>
        /// The tests also search the logs for these values to prove that they are masked.
        /// </summary>
        private const string ApiKey = "secret-key-1", UserToken = "secret-token-2";
        /// <summary>
        /// 2 * 150.5 = 301, the cost the Create test sends; the other tests send 100, and the stub
        /// stores the cost without checking it against the items.
        /// </summary>
        private static readonly List<OrderItem> Items = new() { new OrderItem { Title = "Coffee", Amount = 2, Price = 150.5m } };
        private readonly List<LogEvent> _events = new();
        private readonly ILogger _logger;
        private readonly FpsSettings _settings;
        private readonly FpsServerStub _server;

        public FpsClientsTests()
        {
            // Every event the clients log goes to Emit and is stored in _events, which the asserts
            // then search.
            _logger = new LoggerConfiguration().WriteTo.Sink(this).CreateLogger();
            // Port 0 lets the OS pick a free loopback port; the listener is stopped at once so
            // that the stub, or a test's own HttpListener, can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _settings = new FpsSettings
            {
                Server = new Uri($"http://{IPAddress.Loopback}:{((IPEndPoint)listener.LocalEndpoint).Port}/"),
                ApiKey = ApiKey,
                UserToken = UserToken,
                PayLifetimeInSecond = 60
            };
            listener.Stop();
            // The stub is only constructed here; until a test calls Start, nothing answers on the
            // URL.
            _server = new FpsServerStub(_settings.Server.ToString(), ApiKey, UserToken);
        }

        void ILogEventSink.Emit(LogEvent logEvent) => _events.Add(logEvent);

        public void Dispose() => _server.Dispose();

        private FpsPaymentRestClient StartServerWithPos()
        {
            _server.Start();
            // A null answer from CreatePost would throw NullReferenceException here, failing the
            // test early.
            _settings.PosKey = new FpsPosRestClient(_logger, _settings).CreatePost("Касса").PosKey;
            return new FpsPaymentRestClient(_logger, _settings);
        }

        [Fact]
        public void FailedRequest_IsLoggedWithSecretHeadersMasked()
        {
            // No server is started, so the call fails and GetPosList gives an empty list; the
            // asserts check that the logged failure shows both headers as *** and never their
            // values.
            Assert.Empty(new FpsPosRestClient(_logger, _settings).GetPosList());

            var logged = string.Join("\n", _events.Select(e => e.RenderMessage()));
            Assert.Contains("\"api-key\": \"***\"", logged);
            Assert.Contains("\"user-token\": \"***\"", logged);
            Assert.DoesNotContain(ApiKey, logged);
            Assert.DoesNotContain(UserToken, logged);
        }

        [Fact]
        public void CreatePost_AddsAccountToList_AndEmptyNameGivesNull()
        {
            _server.Start();
            var client = new FpsPosRestClient(_logger, _settings);

            var created = client.CreatePost("Касса 1");
            var listed = Assert.Single(client.GetPosList());

            Assert.Equal((FpsResponseCode.Ok, "Касса 1"), (created.Code, created.PosName));
            Assert.Equal((created.PosName, created.PosKey, true), (listed.PosName, listed.PosKey, listed.IsEnabled));
            // The stub answers an empty name with HTTP 400 and code error 403, which the test
            // expects CreatePost to turn into null.
            Assert.Null(client.CreatePost(""));
        }

        [Fact]
        public void Create_StatusReadsCostBack_AndUnknownPosIsRefused()
        {
            var client = StartServerWithPos();

            var created = client.Create(301m, Items);
            var status = client.CheckPayment(created.SaleToken);

            Assert.Equal(FpsResponseCode.Ok, created.Code);
            Assert.False(string.IsNullOrEmpty(created.QrKey + created.DataSocket.AccessToken));
            // While the operation awaits payment, the stub reports a null result and echoes the
            // cost of 301.
            Assert.Equal((FpsResponseCode.Ok, created.SaleToken, 301m, (bool?)null), (status.Code, status.SaleToken, status.DataPay.Cost, status.Result));

            // PosKey is changed after the client is built, so the next request must pick it up;
            // the stub answers an unknown key with code error 411.
            _settings.PosKey = "unknown";
            var refused = client.Create(301m, Items);
            Assert.Equal((FpsResponseCode.Error, FpsResponseCodeError.NotFoundPos), (refused.Code, refused.CodeError));
        }

        [Fact]
        public void CheckPayment_WaitsForPendingAnswerPastClientTimeout()
        {
            // A separate listener takes the port in place of the stub and answers the first
            // request 4 seconds late with code error 205, which the client must still return.
            using var slow = new HttpListener();
            slow.Prefixes.Add(_settings.Server.ToString());
            slow.Start();
            slow.BeginGetContext(result =>
            {
                var response = slow.EndGetContext(result).Response;
                response.ContentType = "application/json";
                Thread.Sleep(TimeSpan.FromSeconds(4));
                response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"code\":0,\"CodeError\":205}"));
                response.Close();
            }, null);

            var pending = new FpsPaymentRestClient(_logger, _settings).CheckPayment("token");

            Assert.Equal((FpsResponseCode.Error, (FpsResponseCodeError)205), (pending.Code, pending.CodeError));
        }

        [Fact]
        public void Cancel_CancelsLastOperation_AndThenFindsNone()
        {
            var client = StartServerWithPos();
            var created = client.Create(100m, Items);

            Assert.Equal(FpsResponseCode.Ok, client.Cancel().Code);
            Assert.Equal(FpsServerStub.Cancelled, client.CheckPayment(created.SaleToken).Status);
            // The stub cancels only the last operation awaiting payment, so a second cancel finds
            // none and gets code error 101.
            var none = client.Cancel();
            Assert.Equal((FpsResponseCode.Error, FpsResponseCodeError.OperationNotFound), (none.Code, none.CodeError));
        }

        [Fact]
        public void Return_ReturnsOnce()
        {
            var client = StartServerWithPos();
            var created = client.Create(100m, Items);

            Assert.Equal(FpsResponseCode.Ok, client.Return(created.SaleToken).Code);
            // The stub refuses a second return of the same sale token with code error 103.
            var again = client.Return(created.SaleToken);
            Assert.Equal((FpsResponseCode.Error, FpsResponseCodeError.OperationInReturnStatus), (again.Code, again.CodeError));
        }

        [Fact]
        public void WrongApiKey_GivesInvalidKey()
        {
            _server.Start();
            // The stub checks both headers on every request and answers a mismatch with HTTP 401
            // and code error 401.
            _settings.ApiKey = "wrong";

            var refused = new FpsPaymentRestClient(_logger, _settings).Cancel();

            Assert.Equal((FpsResponseCode.Error, FpsResponseCodeError.InvalidKey), (refused.Code, refused.CodeError));
        }

        [Fact]
        public void SafeExecute_RetriesTransportFailure_WithHeadersSetOnce()
        {
            var client = new FpsPaymentRestClient(_logger, _settings);
            IRestRequest request = new RestRequest("api/s1/operation/return", Method.POST);

            // No server is running, so every attempt fails in transport; the asserts expect two
            // logged "Request failed" events.
            var response = client.RestClient.SafeExecute<FpsReturnResponse>(request, _logger, 2, 0);

            Assert.NotNull(response.ErrorException);
            Assert.Equal(2, _events.Count(e => e.MessageTemplate.Text.StartsWith("Request failed")));
            Assert.DoesNotContain(_events, e => e.Exception is ArgumentException);
            // The request object is reused across both attempts, yet the api-key header must
            // appear once, and adding it again must not raise ArgumentException.
            Assert.Single(request.Parameters, p => p.Name == "api-key");
        }
    }
}
