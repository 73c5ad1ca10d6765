using FpsRestClients.Models;
using RestSharp;
using System.Collections.Generic;

namespace FpsRestClients.Payment
{
    /// <summary>
    /// FpsPaymentRestClient returns error responses rather than throwing. Results taken from Data
    /// can still be null when nothing was parsed.
    /// </summary>
    public interface IFpsPaymentRestClient
    {
        /// <summary>
        /// Логер
        /// </summary>
        Serilog.ILogger Logger { get; set; }
        /// <summary>
        /// Клиент соединения
        /// </summary>
        IRestClient RestClient { get; set; }
        /// <summary>
        /// Настройки
        /// </summary>
        FpsSettings Settings { get; }
        /// <summary>
        /// Отменить последнюю операцию операцию
        /// </summary>
        FpsCancelResponse Cancel();
        /// <summary>
        /// Создать операцию оплаты
        /// </summary>
        /// <param name="cost">Стоимость</param>
        /// <param name="items"></param>
        /// <returns></returns>
        FpsCreateResponse Create(decimal cost, List<OrderItem> items);
        /// <summary>
        /// Вернуть средства за операцию
        /// </summary>
        /// <param name="saleToken">Токен операции</param>
        /// <returns></returns>
        FpsReturnResponse Return(string saleToken);
        /// <summary>
        /// Проверить статус платежа по sale_token
        /// </summary>
        /// <param name="saleToken">Токен операции</param>
        /// <returns></returns>
        FpsCheckPaymentResponse CheckPayment(string saleToken);
    }
}
