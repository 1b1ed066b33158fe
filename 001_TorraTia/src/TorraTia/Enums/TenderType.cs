/*
 * Tender type codes; only OnlinePayment, value 10, is defined.
 */
namespace TorraTia.Enums
{
    public enum TenderTypeE
    {
        OnlinePayment = 10,
    }
}
