/*
 * Numeric codes that CreateStockMovement casts into Item_Stock_Type_ID; no member has value 5.
 */
namespace TorraTia.Enums
{
    public enum ItemStockTypeE
    {
        Undefined = 0,
        Outright = 1,
        HouseBuy = 2,
        Ssb = 3,
        NewGoods = 4,
        Seconds = 6,
        Consignment = 7,
        Csb = 8,
        GradedGoods = 9,
        ShopSoiled = 10,
    }
}
