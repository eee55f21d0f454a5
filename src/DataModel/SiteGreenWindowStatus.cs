/*
 * Green window status of a site: success, invalid site, or a dwell state.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SiteGreenWindowStatus
    {
        Success = 0,
        InvalidSite = 1,
        DwellActivated = 2,
        DwellDeactivated = 3,
        DwellInhibited = 4
    }
}
