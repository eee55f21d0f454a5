/*
 * Stop (0) or start (1) sending site status.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SiteStatusRequestType
    {
        StopSendingSiteStatus = 0,
        StartSendingSiteStatus = 1
    }
}
