/*
 * Server error codes as numbers, 1xx for operations and 4xx for keys, request parameters and cash
 * registers; None (0) is the default and the value used for local failures.
 */
namespace FpsRestClients.Models
{
    /// <summary>
    /// Класс возвращает код и описание ошибок
    /// </summary>
    public enum FpsResponseCodeError
    {
        None = 0,
        OperationNotFound = 101,
        OperationDeprecated = 102,
        OperationInReturnStatus = 103,
        InvalidKey = 401,
        BranchNotFound = 402,
        InvalidRequestParameters = 403,
        NotFoundPos = 411,
        PosCreationLimitExceeded = 412
    }
}
