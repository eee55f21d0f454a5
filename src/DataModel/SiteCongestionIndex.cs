/*
 * Congestion index codes: 0 to 3 grade traffic and cycle length, while 4, 7, 8 and 14 mark a
 * warning, fallback or an unused subsystem.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SiteCongestionIndex
    {
        LightTrafficAndLowCycleLength = 0,
        MediumTrafficAndMediumCycleLength = 1,
        MediumTrafficAndHighCycleLength = 2,
        HeavyTrafficAndHighCycleLength = 3,
        LowCycleLengthWarning = 4,
        CongestionWarning = 7,
        Fallback = 8,
        UnusedSubsystem = 14
    }
}
