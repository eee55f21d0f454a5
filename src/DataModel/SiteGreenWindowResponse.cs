/*
 * Carries the status returned for a green window request on one site.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public class SiteGreenWindowresponse
    {
        public ushort SiteId { get; set; }

        public SiteGreenWindowStatus Status { get; set; }
    }
}
