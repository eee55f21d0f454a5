/*
 * Distinguishes the two alarm type numbering schemes an event log request can carry, with values 0
 * and 1.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum EventLogRequestAlarmType
    {
        AlarmTypeAllocatedByRta = 0,
        ExtendedAlarmTypeAllocatedByRta = 1
    }
}
