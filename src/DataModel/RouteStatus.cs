/*
 * Whether a route is active (1) or not active (0).
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum RouteStatus
    {
        NotActive = 0,
        Active = 1
    }
}
