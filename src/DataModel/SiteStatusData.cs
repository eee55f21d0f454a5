/*
 * Gathers everything reported about one site's status into a single object: flags, plan numbers,
 * locks, phase data, demands, subsystem information and cycle lengths. The nested objects are null
 * until assigned.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    public class SiteStatusData
    {
        public SiteStatusData()
        {
            // Pre-created so callers can add entries straight away. It has a setter, though, so it
            // can still be replaced, even with null.
            this.PhaseStatus = new Dictionary<PhaseStatus, bool>();
            PhaseDemands = new List<Phase>();
            // Starts with all 32 bits set (0xFFFFFFFF) rather than 0. An object that has not yet
            // been filled therefore does not read as having no groups in green.
            SignalGroupGreenBitmask = uint.MaxValue;
        }

        public ushort SiteId { get; set; }

        public SiteStatus SiteStatus { get; set; }

        public SitePlanNumbers PlanNumbers { get; set; }

        public SiteSpecialFacilities SpecialFacilities { get; set; }

        public SiteLocks Locks { get; set; }

        public SitePhaseData PhaseData { get; set; }

        public SitePhaseTimes PhaseTimes { get; set; }

        public IDictionary<PhaseStatus, bool> PhaseStatus { get; set; }

        public SiteFlagsContent FlagsContent { get; set; }

        public uint SignalGroupGreenBitmask { get; set; }

        /// <summary>
        /// Get-only and created in the constructor, so demanded phases are added to this same list.
        /// </summary>
        public List<Phase> PhaseDemands { get; }

        public SiteSubsystemInfos Subsystem { get; set; }

        public ushort NominalCycleLength { get; set; }

        public ushort RequiredCycleLength { get; set; }
    }
}
