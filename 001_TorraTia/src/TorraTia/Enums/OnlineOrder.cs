/*
 * Online order status codes; only Processed, value 1, is defined.
 */
namespace TorraTia.Enums
{
    public enum OnlineOrderE
    {
        Processed = 1
    }
}
