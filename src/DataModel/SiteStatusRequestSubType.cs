/*
 * How a site status request treats its site list: none, replace, remove or add.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SiteStatusRequestSubType
    {
        NoSiteIncludedInMessage = 0,
        ReplaceSiteList = 1,
        RemoveSiteList = 2,
        AddSiteList = 3
    }
}
