/*
 * Lane arrow directions numbered from zero: left, through and right.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum LaneArrow
    {
        Left = 0,
        Through = 1,
        Right = 2
    }
}
