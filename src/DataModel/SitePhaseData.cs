/*
 * Groups a site's current phase, its current interval and the elapsed time within that phase.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public class SitePhaseData
    {
        public ushort ElapsedPhaseTime { get; set; }

        public PhaseInterval CurrentPhaseInterval { get; set; }

        public Phase CurrentPhase { get; set; }
    }
}
