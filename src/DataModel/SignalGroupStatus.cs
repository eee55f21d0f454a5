/*
 * Signal group state as a single value: red is 0, green is 1.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SignalGroupStatus
    {
        Red = 0,
        Green = 1
    }
}
