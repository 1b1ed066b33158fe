/*
 * Online transaction kinds: Sales is 1 and SSBRenewal is 2.
 */
namespace TorraTia.Enums
{
    public enum OnlineSalesTransactionTypeE
    {
        Sales = 1,
        SSBRenewal = 2
    }
}
