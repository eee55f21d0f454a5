namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Alarm or Flag to log.
    /// </summary>
    public class EventLogRequestAlarm
    {
        /// <summary>
        /// Gets or sets type of alarm/flag.
        /// </summary>
        public EventLogRequestAlarmType RequestAlarmType { get; set; }

        /// <summary>
        /// Gets or sets value which acts as identifier. Valid value ranges from 1- 65535.
        /// </summary>
        public ushort AlarmTypeValue { get; set; }
    }
}
