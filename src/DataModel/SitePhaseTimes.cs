/*
 * Pairs the next phase with the remaining time of the current one.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public class SitePhaseTimes
    {
        public int RemainingPhaseTime { get; set; }

        public Phase NextPhase { get; set; }
    }
}
