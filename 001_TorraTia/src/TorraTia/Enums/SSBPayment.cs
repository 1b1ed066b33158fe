/*
 * Payment component codes numbered 1 to 4, visible only inside this assembly.
 */
namespace TorraTia.Enums
{
    enum SSBPaymentTypeE
    {
        Capital = 1,
        InitiationFee = 2,
        Interest = 3,
        AdminFee = 4
    }
}
