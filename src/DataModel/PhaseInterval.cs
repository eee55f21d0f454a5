/*
 * The eight intervals of a phase, numbered 0 to 7, so each value fits in three bits.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum PhaseInterval
    {
        LateStart = 0,
        MinimumGreen = 1,
        VariableInitialGreen = 2,
        Rest = 3,
        EarlyCutOffGreen = 4,
        RedOrYellow = 5,
        Yellow = 6,
        AllRed = 7
    }
}
