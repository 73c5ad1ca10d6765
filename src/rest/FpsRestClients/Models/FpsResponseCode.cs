/*
 * A response without a code field deserializes as 0, the default, and so reads as Error.
 */
namespace FpsRestClients.Models
{
    public enum FpsResponseCode
    {
        Error = 0,
        Ok = 1
    }
}
