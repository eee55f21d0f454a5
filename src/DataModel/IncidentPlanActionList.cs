namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// List of actions in an Incident Plan.
    /// </summary>
    public class IncidentPlanActionList
    {
        /// <summary>
        /// Gets or sets action number in list of action.
        /// </summary>
        public int ActionListNumber { get; set; }

        /// <summary>
        /// Gets or sets time constraint in seconds.
        /// </summary>
        public int TimeConstraint { get; set; }

        /// <summary>
        /// Gets or sets list of actions.
        /// </summary>
        public List<IncidentPlanAction> Actions { get; set; } = new List<IncidentPlanAction>();
    }
}
