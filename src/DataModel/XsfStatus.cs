/*
 * An on/off status, with off as 0 and on as 1.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum XsfStatus
    {
        Off = 0,
        On = 1
    }
}
