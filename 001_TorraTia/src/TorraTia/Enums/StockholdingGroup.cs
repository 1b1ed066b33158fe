/*
 * Holding group codes, cast to int for Stock_Holding_Group_ID values and parameters.
 */
namespace TorraTia.Enums
{
    public enum StockholdingGroupE
    {
        RetailFloor = 2,
        Sold = 8,
        CollectionBasket = 16
    }
}
