namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Detector Details
    /// </summary>
    public class Detector
    {
        /// <summary>
        /// No data received from detector mask value
        /// </summary>
        public const ushort NoDataReceivedFromDetector = 65534;

        /// <summary>
        /// Detector data value when there is Alarm flag set indicating Faulty sensor in mask form
        /// </summary>
        public const ushort DetectorAlarm = 65535;

        /// <summary>
        /// Gets or sets the ID of the detector
        /// </summary>
        public ushort DetectorId { get; set; }

        /// <summary>
        /// Gets or sets the Count value of the detector
        /// </summary>
        public ushort Count { get; set; }

        /// <summary>
        /// Gets or sets the response type of the detector
        /// </summary>
        public DetectorResponceType ResponseType { get; set; }
    }
}
