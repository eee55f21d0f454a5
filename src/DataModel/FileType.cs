/*
 * Numeric codes 1 to 6 that select which kind of file a file request concerns.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum FileType
    {
        EventLog = 1,
        History = 2,
        StrategicMonitor = 3,
        DetectorCounts = 4,
        ANTTS = 5,
        System = 6
    }
}
