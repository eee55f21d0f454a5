namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// The Ramp details
    /// </summary>
    public class RampInfos
    {
        /// <summary>
        /// Maximum ramp number
        /// </summary>
        public const ushort MaxRampNumber = 1023;

        /// <summary>
        /// Gets or sets Ramp number
        /// </summary>
        public ushort RampNumber { get; set; }

        /// <summary>
        /// Gets or sets slave Controller Id
        /// </summary>
        public ushort RampControllerSiteId { get; set; }

        /// <summary>
        /// Gets or sets red time which is buffered period of one second for controllers to get ready before the set action time
        /// </summary>
        public ushort RedTime { get; set; }
    }
}
