using System.Collections.Generic;
using FpsRestClients.Models;

namespace FpsRestClients.Pos
{
    /// <summary>
    /// In FpsPosRestClient, failures never throw: GetPosList gives an empty list and CreatePost
    /// gives null.
    /// </summary>
    public interface IFpsPosRestClient
    {
        /// <summary>
        /// Получить список интернет касс
        /// </summary>
        /// <returns></returns>
        List<FpsPosResponse> GetPosList();
        /// <summary>
        /// Создать кассу
        /// </summary>
        /// <param name="posName">Имя кассы</param>
        /// <returns></returns>
        FpsPosResponse CreatePost(string posName);
    }
}
