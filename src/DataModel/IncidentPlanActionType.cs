/*
 * Incident plan action codes; the values are sparse, not consecutive, running from 0 up to 65535
 * for plan deletion.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum IncidentPlanActionType
    {
        DISCONNECT = 0,
        CONNECT = 1,
        REMOVE_INCIDENT_PLAN = 4,
        APPLY_INCIDENT_PLAN = 5,
        CLEAR_ERROR_FLAGS = 6,
        REQUEST_ACTION_DATA = 8,
        UPDATE_DATA = 64,
        DELETE_PLAN = 65535
    }
}
