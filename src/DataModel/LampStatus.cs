/*
 * Lamp state of a site: normal, flashing yellow, blacked out or unknown.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum LampStatus
    {
        Normal = 0,
        FlashingYellow = 1,
        BlackedOut = 2,
        Unknown = 3
    }
}
