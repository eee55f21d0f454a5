namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Sources of the Incident Plan.
    /// </summary>
    public class IncidentPlanSourceActions
    {
        /// <summary>
        /// Gets or sets source type and source identifier.
        /// </summary>
        public SourceType SourceType { get; set; }

        /// <summary>
        /// Gets or sets names of the sites region.
        /// </summary>
        public string RegionName { get; set; }

        /// <summary>
        /// Gets or sets action list containing actions to be executed.
        /// </summary>
        public List<IncidentPlanActionList> ActionList { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IncidentPlanSourceActions"/> class.
        /// </summary>
        public IncidentPlanSourceActions()
        {
            // Created up front so action lists can be appended without a null check.
            this.ActionList = new List<IncidentPlanActionList>();
        }
    }
}
