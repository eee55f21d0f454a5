/*
 * Names the dwell command parameters: preferred and alternate phases, durations, no-skip and
 * active.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.CommandParameter
{
    /// <summary>
    /// Dwell type
    /// </summary>
    public enum DwellType
    {
        PREFERRED_DWELL_PHASE, ALTERNATE_DWELL_PHASE, DWELL_DURATION, PERMANENT_DWELL_DURATION,
        NO_SKIP, ACTIVE
    }
}
