namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Incident plan status.
    /// </summary>
    public class IncidentPlanStatus
    {
        /// <summary>
        /// Gets or sets a value indicating whether indicates whether the incident is picked, cleared selection causes location to do a combination and/or vervaloo test first, then, if that fails, it will Mantrak the location.
        /// </summary>
        public bool IncidentOn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether indicates whether the plan is timed out in region. Response are retained until a notification is issued.
        /// </summary>
        public bool RegionTimeout { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether region indicates Action commands were incomplete or invalid in region.
        /// </summary>
        public bool RegionActionDataError { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether indicates if region action wait is in progress.
        /// </summary>
        public bool RegionWait { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether indicates whether the plan is timed out in main controller.
        /// </summary>
        public bool CentralManagerTimeout { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether region Action commands were incomplete or invalid in main controller.
        /// </summary>
        public bool CentralManagerActionDataError { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether indicates if main controller action wait is in progress.
        /// </summary>
        public bool CentralManagerWait { get; set; }
    }
}
