/*
 * Result codes for locks-and-trims responses: 0 is success, and 1 to 5 each name one reason for
 * failure.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum LocksAndTrimsResponseStatus
    {
        Success = 0,
        RegionNotFound = 1,
        SubsystemNumberWasOutOfRange = 2,
        SiteNotFound = 3,
        InsufficientUserAccessLevel = 4,
        IllegalValue = 5
    }
}
