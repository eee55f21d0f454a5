/*
 * Signal group directions numbered from 1: through, right, left and pedestrian.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SignalGroupDirectionType
    {
        Through = 1,
        Right = 2,
        Left = 3,
        Pedestrian = 4
    }
}
