/*
 * Numeric tender source codes; values 2 and 4 to 7 are undefined.
 */
namespace TorraTia.Enums
{
    public enum TenderSourceE
    {
        SalesTransaction = 1,
        SSBPayment = 3,
        OnlinePayment = 8
    }
}
