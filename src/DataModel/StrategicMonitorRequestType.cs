/*
 * Stop (0) or start (1) sending strategic monitor data.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum StrategicMonitorRequestType
    {
        StopSendingStrategicMonitor = 0,
        SendStrategicMonitorData = 1
    }
}
