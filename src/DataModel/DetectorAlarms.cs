namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Alarm flags of detectors
    /// </summary>
    public class DetectorAlarms
    {
        /// <summary>
        /// Maximum value of alarm flag enum for vehicle detector
        /// </summary>
        public const int MaxAlarmFlagForVehicleDetector = 24;

        /// <summary>
        /// Maximum value of alarm flag enum for pushbuttons
        /// </summary>
        public const int MaxAlarmFlagForPushButtons = 8;

        /// <summary>
        /// Initializes a new instance of the <see cref="DetectorAlarms"/> class
        /// </summary>
        public DetectorAlarms()
        {
            // Both lists are created here and have no setter, so they are never null and are
            // filled in place.
            this.AlarmsForVehicleDetectors = new List<ushort>();
            this.AlarmsForPushButtons = new List<ushort>();
        }

        /// <summary>
        /// Gets the detector numbers for which alarm flags are set for vehicle detectors for site.
        /// </summary>
        public List<ushort> AlarmsForVehicleDetectors { get; }

        /// <summary>
        /// Gets the detector numbers for which alarm flags are set for push buttons for site.
        /// </summary>
        public List<ushort> AlarmsForPushButtons { get; }
    }
}
