/*
 * Models a detector station: each station has a detector category, a ramp number, a ramp
 * controller site, and a list of detectors with occupancy, count and a fault flag.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    public class StationDetector
    {
        public ushort Occupancy { get; set; }

        public ushort Count { get; set; }

        public bool IsFaulty { get; set; }
    }

    public class StationInfos
    {
        public StationInfos()
        {
            // Created here and get-only, so Detectors is never null and starts empty.
            Detectors = new List<StationDetector>();
        }

        public StationDetectorCategory DetectorCategory { get; set; }

        public ushort RampNumber { get; set; }

        public ushort RampControllerSiteId { get; set; }

        public List<StationDetector> Detectors { get; }
    }
}
