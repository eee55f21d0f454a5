/*
 * Outcome of a route pre-emption request: 0 for success, 1 for failure.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum RoutePreEmptionresponseStatus
    {
        Success = 0,
        Failure = 1
    }
}
