/*
 * Whether data is sent at the end of every cycle or only the current one.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SendingDataMode
    {
        SendDataAtEndOfEveryCycle = 0,
        SendDataAtEndOfCurrentCycleOnly = 1
    }
}
