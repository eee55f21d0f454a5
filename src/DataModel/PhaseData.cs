namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Contains details of the phase data
    /// </summary>
    public class PhaseData
    {
        /// <summary>
        /// Gets or sets the current phase
        /// </summary>
        public Phase CurrentPhase { get; set; }

        /// <summary>
        /// Gets or sets the current phase interval
        /// </summary>
        public PhaseInterval PhaseInterval { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether indicates whether phase changed occurs
        /// </summary>
        public bool PhaseChangeOccurrence { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether true when current phase is being elongated (stretched) due to vehicles traveling on them, indicating whether the current phase is being stretched
        /// </summary>
        public bool StretchPhase { get; set; }
    }
}
