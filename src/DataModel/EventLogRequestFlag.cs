/*
 * Bit values for event log request flags; each is a separate power of two, so they combine with
 * bitwise OR, e.g. 1 | 4 = 5.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum EventLogRequestFlag
    {
        FaultLogFlag = 1,
        AlarmDisplayFlag = 2,
        EventLogFlag = 4,
        AlarmTypeFlag = 16,
        FaultFlag = 64,
        FlagsPresentFlag = 128
    }
}
