namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Congestion message type
    /// </summary>
    public enum CongestionMessageType
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is not a valid message type.
        /// </summary>
        Congestion = 1, CongestionIndex, DetectorCongestion
    }
}
