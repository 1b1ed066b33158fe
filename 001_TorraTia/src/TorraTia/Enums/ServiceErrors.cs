/*
 * Numeric service error categories, numbered 1 to 5 without gaps.
 */
namespace TorraTia.Enums
{
    public enum ServiceErrorE
    {
        APISMS = 1,
        SalesTransaction = 2,
        SSBRenewal = 3,
        OutofStock = 4,
        APIFailure = 5
    }
}
