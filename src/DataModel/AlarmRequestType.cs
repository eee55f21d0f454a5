/*
 * Alarm manager request codes; the numbering has gaps, so ShowAlarm is 5, ClearAlarm is 8 and
 * DeleteAlarm is 9.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Alarm Request
    /// </summary>
    public enum AlarmRequestType
    {
        DisconnectFromAlarmManager, ConnectToAlarmManager, AcknowledgeAlarm, HideAlarm, ShowAlarm = 5,
        ClearAlarm = 8, DeleteAlarm
    }
}
