/*
 * Names the incident plan command parameters, from request type and on/off actions to plan id,
 * name, duration and comment.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.CommandParameter
{
    /// <summary>
    /// Incident plan type
    /// </summary>
    public enum IncidentPlanType
    {
        REQUEST_TYPE, ON_ACTION, OFF_ACTION, INCIDENT_PLAN_ID, INCIDENT_PLAN_NAME,
        DURATION, COMMENT, ACTIVE
    }
}
