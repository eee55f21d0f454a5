namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Details of detectors.
    /// </summary>
    public class DetectorDetails
    {
        /// <summary>
        /// Gets or sets detector numbers.
        /// </summary>
        public int DetectorNumber { get; set; }

        /// <summary>
        /// Gets or sets indicates arm or link number.
        /// </summary>
        public int ArmNumber { get; set; }

        /// <summary>
        /// Gets or sets lane within the arm in which the detector is located.
        /// </summary>
        public int LaneNumber { get; set; }

        /// <summary>
        /// Gets or sets position of the corresponding detector.
        /// </summary>
        public int DetectorPosition { get; set; }
    }
}
