/*
 * Stock availability codes; only NoStock, value 4, is defined.
 */
namespace TorraTia.Enums
{
    public enum StockAvailability
    {
        NoStock = 4
    }
}
