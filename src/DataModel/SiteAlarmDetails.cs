namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Alarm flags
    /// </summary>
    public class SiteAlarmDetails
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SiteAlarmDetails"/> class.
        /// </summary>
        public SiteAlarmDetails()
        {
            // Created empty so flags can be set by key; the setter still allows it to be replaced,
            // including with null.
            this.AlarmFlags = new Dictionary<AlarmType, bool>();
        }

        /// <summary>
        /// Gets or sets the details of AlarmType and its Status.
        /// </summary>
        public IDictionary<AlarmType, bool> AlarmFlags { get; set; }

        /// <summary>
        /// Gets or sets the details of detector alarms.
        /// </summary>
        public DetectorAlarms DetectorAlarmsDetails { get; set; }
    }
}
