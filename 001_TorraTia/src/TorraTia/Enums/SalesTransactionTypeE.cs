/*
 * Sales transaction type codes; only Standard, value 1, is defined.
 */
namespace TorraTia.Enums
{
    public enum SalesTransactionTypeE
    {
        Standard = 1
    }
}
