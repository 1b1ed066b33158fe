/*
 * Sales transaction status codes; only Completed, value 4, is defined.
 */
namespace TorraTia.Enums
{
    public enum SalesTransactionStatusE
    {
        Completed = 4,
    }
}
