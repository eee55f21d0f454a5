namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Details of detector congestion.
    /// </summary>
    public class DetectorCongestionIndex
    {
        /// <summary>
        /// Gets or sets degree of saturation index saved in detector history file is being written every analysis period. This is a weighted average of split saturation (%).
        /// </summary>
        public DegreeOfSaturationIndex DegreeOfSaturationIndex { get; set; }

        /// <summary>
        /// Gets or sets detector Flow Ratio derived from lane flow and target lane flow.
        /// </summary>
        public FlowRatioIndex FlowRatioIndex { get; set; }
    }
}
