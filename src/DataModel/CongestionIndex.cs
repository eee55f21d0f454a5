/*
 * Congestion index levels; values 0–4 run in order, then CongestionWarning is 7, Fallback is 8 and
 * UnusedSubsystem is 14.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum CongestionIndex
    {
        LightTrafficAndLowCycleLength,
        MediumTrafficAndMediumCycleLength,
        MediumTrafficAndHighCycleLength,
        HeavyTrafficAndHighCycleLength,
        LowCycleLengthWarning,
        CongestionWarning = 7,
        Fallback,
        UnusedSubsystem = 14
    }
}
