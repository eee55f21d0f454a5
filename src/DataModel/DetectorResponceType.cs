/*
 * Detector response outcomes: count received, no data from the controller, or detector alarm.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum DetectorResponceType
    {
        CountReceived, NoDataReceivedFromController, DetectorAlarm
    }
}
