namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Incident plan details
    /// </summary>
    public class IncidentPlan
    {
        /// <summary>
        /// Gets or sets incident plan name
        /// </summary>
        public string IncidentPlanName { get; set; }

        /// <summary>
        /// Gets or sets incident plan Id
        /// </summary>
        public uint IncidentPlanId { get; set; }

        /// <summary>
        /// Gets or sets active action list.
        /// </summary>
        public ushort OnAction { get; set; }

        /// <summary>
        /// Gets or sets inactive action list.
        /// </summary>
        public ushort OffAction { get; set; }

        /// <summary>
        /// Gets or sets incident plan status
        /// </summary>
        public IncidentPlanStatus Status { get; set; }

        /// <summary>
        /// Gets or sets duration of the incident response in minutes, Valid range is 0 - 9999(infinite duration).
        /// </summary>
        public ushort Duration { get; set; }

        /// <summary>
        /// Gets or sets remarks
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IncidentPlan"/> class.
        /// </summary>
        public IncidentPlan()
        {
            // Status starts as an all-false instance so flags can be read or set without a null
            // check.
            this.Status = new IncidentPlanStatus();
        }
    }
}
