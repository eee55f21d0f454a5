/*
 * Station detector roles: ramp count detector, or first or second queue detector.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum StationDetectorCategory
    {
        RampCountDetector = 0,
        FirstQueueDetector = 1,
        SecondQueueDetector = 2
    }
}
