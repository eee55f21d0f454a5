namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Action to be performed in the incident plan.
    /// </summary>
    public class IncidentPlanAction
    {
        /// <summary>
        /// Gets or sets action to be taken, format of the form TYPE INTERPRETATION ARG [ARG ...].
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Gets or sets action comment.
        /// </summary>
        public string Comment { get; set; }
    }
}
