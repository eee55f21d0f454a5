/*
 * Kinds of incident plan response: full update, status update or requested data.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum IncidentPlanResponseType
    {
        FullUpdate = 0,
        StatusUpdate = 1,
        RequestData = 2
    }
}
