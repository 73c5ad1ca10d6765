/*
 * Cancel response adding nothing beyond the shared code, error code and message.
 */
namespace FpsRestClients.Models
{
    public class FpsCancelResponse : FpsResponseBase
    {
    }
}
