/*
 * Converts one generic Command into a typed request for an action list, locks and trims, an
 * incident plan or dwell, with one method for each kind of request.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools
{
    public interface ICommandMessageParser
    {
        ActionListRequest ToActionListRequest(Command command);
        LocksAndTrimsRequest ToLocksAndTrimsRequest(Command command);
        IncidentPlanRequest ToIncidentPlanRequest(Command command);
        DwellRequest ToDwellRequest(Command command);
    }
}
