/*
 * Site status response codes at the very top of the ushort range, 0xFFFE and 0xFFFF.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SiteStatusresponseType : ushort
    {
        SiteStatusPhaseChange = 0xFFFE,
        SiteStatusAcknowledge = 0xFFFF
    }
}
