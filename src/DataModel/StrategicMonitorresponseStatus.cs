/*
 * Strategic monitor response codes; 8 marks a data message rather than a status.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum StrategicMonitorresponseStatus
    {
        Success = 0,
        RegionNotFound = 1,
        StrategicMonitorData = 8
    }
}
