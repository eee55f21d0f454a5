/*
 * Planned lamp states: off (0), on (1) or flashing yellow (2).
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum PlannedLampStatusType
    {
        Off = 0,
        On = 1,
        FlashingYellow = 2
    }
}
