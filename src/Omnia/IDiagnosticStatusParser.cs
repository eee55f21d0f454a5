/*
 * Turns a diagnostic status with its alarms, or a plain alarm list, into an untyped result object
 * that the caller must cast.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Omnia
{
    public interface IDiagnosticStatusParser
    {
        object Parse(DiagnosticStatus diagnostic, AlarmCollection alarms);
        object Parse(List<Alarm> alarms);
    }
}
