/*
 * Contract for publishing site status: one overload takes diagnostics with alarms, the other takes
 * alarms only.
 */
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Agents
{
    public interface ISiteStatusAgent
    {
        void Send(DiagnosticStatusCollection diagnostics, AlarmCollection alarms);

        void Send(AlarmCollection alarms);
    }
}
