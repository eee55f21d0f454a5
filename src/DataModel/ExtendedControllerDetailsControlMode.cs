/*
 * Control mode in extended controller details: fixed time only (0), or adaptive or fixed time (1).
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum ExtendedControllerDetailsControlMode
    {
        FixedTimeControlOnly = 0,
        AdaptiveOrFixedTimeControl = 1
    }
}
