/*
 * Error codes for a failed route pre-emption response, numbered 128 to 139, so each has the top
 * bit of a byte set.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum RoutePreEmptionresponseErrorCode
    {
        DatabaseReadError = 128,
        DatabaseFormatError = 129,
        SiteNotFound = 130,
        SiteAlreadyLoaded = 131,
        RouteNotFound = 132,
        MemoryAllocationFailure = 133,
        RouteNotActive = 134,
        RouteNotHeld = 135,
        RouteIsActive = 136,
        InsufficientAccessLevel = 137,
        RouteConflict = 138,
        WorkstationNotConnected = 139
    }
}
