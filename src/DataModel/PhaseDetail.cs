namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Details of the phase
    /// </summary>
    public class PhaseDetail
    {
        /// <summary>
        /// Gets or sets the name of the phase
        /// </summary>
        public string PhaseName { get; set; }

        /// <summary>
        /// Gets or sets the phase type
        /// </summary>
        public Phase PhaseType { get; set; }

        /// <summary>
        /// Gets or sets the phase progressive
        /// </summary>
        public int PhaseProgressive { get; set; }

        /// <summary>
        /// Gets or sets the signal groups associated with this phase. The signal group of number -1 indicates unused entry
        /// </summary>
        public List<int> SignalGroupsAccociated { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhaseDetail"/> class
        /// </summary>
        public PhaseDetail()
        {
            // Created empty so groups can be added directly; the property doc marks entries of -1
            // as unused slots.
            this.SignalGroupsAccociated = new List<int>();
        }
    }
}
