/*
 * Runs one pass over the FPS clients against a server named on the command line. It creates a POS
 * account and lists the accounts. With that account's key in the shared settings, it creates a
 * payment, checks it, cancels it and checks it again, then creates a second payment and returns
 * it, printing each result as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FpsRestClients.Models;
using FpsRestClients.Payment;
using FpsRestClients.Pos;
using Newtonsoft.Json;
using Serilog;

namespace FpsExample
{
    /// <summary>
    /// Пример: касса и операции оплаты через клиенты FPS. Аргументы: URL сервера, api-key, user-token
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ILogger logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
            // args needs at least three values (server URL, api-key, user-token); with fewer, the
            // indexing throws before any request is made.
            var settings = new FpsSettings { Server = new Uri(args[0]), ApiKey = args[1], UserToken = args[2], PayLifetimeInSecond = 300 };

            var posClient = new FpsPosRestClient(logger, settings);
            var pos = posClient.CreatePost("Example POS");
            Print("CreatePost", pos);
            Print("GetPosList", posClient.GetPosList());

            // The payment client is built from this same settings object, so PosKey is set first;
            // if CreatePost gave null, PosKey becomes null.
            settings.PosKey = pos?.PosKey;
            var paymentClient = new FpsPaymentRestClient(logger, settings);
            var items = new List<OrderItem>
            {
                new OrderItem { Title = "Coffee", Amount = 2, Price = 150 },
                new OrderItem { Title = "Cake", Amount = 1, Price = 200 }
            };
            // 2 * 150 + 1 * 200 = 500.
            var cost = items.Sum(item => item.Amount * item.Price);
            var payment = paymentClient.Create(cost, items);
            Print("Create", payment);
            Print("CheckPayment", paymentClient.CheckPayment(payment?.SaleToken));
            // Cancel takes no sale token; the CheckPayment after it shows the first payment's
            // status once the cancel is done.
            Print("Cancel", paymentClient.Cancel());
            Print("CheckPayment", paymentClient.CheckPayment(payment?.SaleToken));

            // A second payment is created so that Return acts on an operation that was not
            // cancelled.
            var returned = paymentClient.Create(cost, items);
            Print("Create", returned);
            Print("Return", paymentClient.Return(returned?.SaleToken));
        }

        /// <summary>
        /// JsonConvert writes a null result as null, so a failed call still prints a line.
        /// </summary>
        private static void Print(string call, object result) => Console.WriteLine($"{call}: {JsonConvert.SerializeObject(result)}");
    }
}
