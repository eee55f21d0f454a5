/*
 * Holds a site's subsystem number, its congestion index and a married flag.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public class SiteSubsystemInfos
    {
        public ushort SubsystemNumber { get; set; }

        public CongestionIndex CongestionIndex { get; set; }

        public bool Married { get; set; }
    }
}
