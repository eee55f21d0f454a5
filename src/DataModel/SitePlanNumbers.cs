/*
 * Holds the split and offset plan numbers currently reported for a site.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public class SitePlanNumbers
    {
        public ushort SplitPlanNumber { get; set; }

        public ushort OffsetPlanNumber { get; set; }
    }
}
