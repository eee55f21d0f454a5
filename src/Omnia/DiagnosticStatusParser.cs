/*
 * Turns a device diagnostic snapshot and its open alarms into dynamic objects built from anonymous
 * types, with string keys and text status values. The diagnostic Parse looks up six parameters by
 * key and adds each one found as a Key/Value pair in a fixed order. It then copies any LOCK or
 * DWELL parameters as they are and appends the unended alarms of the same asset. The list Parse
 * shapes alarms the same way but does not filter by asset. Two private switch maps turn status and
 * mode enum values into text labels, and no state is kept between calls.
 */
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Omnia
{
    /// <summary>
    /// Parser for the Diagnostic Status
    /// </summary>
    public class DiagnosticStatusParser : IDiagnosticStatusParser
    {
        /// <summary>
        /// Parse for a DiagnosticStatus
        /// </summary>
        public dynamic Parse(DiagnosticStatus diagnostic, AlarmCollection alarms)
        {
            // Four keys are the enum member's integer value written as decimal text, while the
            // other two are literal names. List.Find returns the first match or null, so a later
            // parameter with the same key is ignored by these lookups.
            var statusModelParameter = diagnostic.Parameters.Find(x => x.Key == ((int)WellKnownDiagnosticParameters.Status).ToString());
            var operatingModeModelParameter = diagnostic.Parameters.Find(x => x.Key == ((int)WellKnownDiagnosticParameters.OperatingMode).ToString());
            var planProgressIdParameter = diagnostic.Parameters.Find(x => x.Key == ((int)WellKnownDiagnosticParameters.PlanProgressId).ToString());
            var offsetPlanParameter = diagnostic.Parameters.Find(x => x.Key == ((int)WellKnownDiagnosticParameters.OffsetPlan).ToString());
            var splitPlanParameter = diagnostic.Parameters.Find(x => x.Key == "SPLIT_PLAN_NUMBER");
            var subsystemPlanParameter = diagnostic.Parameters.Find(x => x.Key == "SUBSYSTEM_PLAN");

            // The result is an anonymous type held as dynamic, and its lists are filled later
            // through dynamic dispatch. The member names declared here are the names the receiving
            // side reads.
            dynamic diagnosticStatus = new
            {
                AcquisitionTime = diagnostic.StatusTime,
                Alarms = new List<dynamic>(),
                StatusParameters = new List<dynamic>()
            };

            // Parse Status
            if (statusModelParameter != null)
            {
                // Value is cast to int before the enum cast, so a value that cannot be cast to int
                // throws here. An int that names no handled member still adds a STATUS entry, but
                // ParseStatus's default leaves its Value null.
                diagnosticStatus.StatusParameters.Add(new { Key = "STATUS", Value = ParseStatus((WellKnownTrafficLightControllerStatusType)(int)statusModelParameter.Value) });
            }

            // Parse Mode
            if (operatingModeModelParameter != null)
            {
                // Same conversion as STATUS; an unhandled mode value gives an OPERATING_MODE entry
                // whose Value is null.
                diagnosticStatus.StatusParameters.Add(new { Key = "OPERATING_MODE", Value = ParseMode((WellKnownTrafficLightControllerOperativeModeType)(int)operatingModeModelParameter.Value) });
            }

            // Parse planProgressId
            if (planProgressIdParameter != null)
            {
                // Plan numbers are passed on as raw ints with no mapping; only status and mode are
                // turned into labels.
                diagnosticStatus.StatusParameters.Add(new { Key = "PLAN_PROGRESSID", Value = (int)planProgressIdParameter.Value });
            }

            // Parse offsetPlan
            if (offsetPlanParameter != null)
            {
                diagnosticStatus.StatusParameters.Add(new { Key = "OFFSET_PLAN_NUMBER", Value = (int)offsetPlanParameter.Value });
            }

            // Parse splitPlan
            if (splitPlanParameter != null)
            {
                // The anonymous member takes its name from the property, so Key carries the
                // literal "SPLIT_PLAN_NUMBER" that matched above.
                diagnosticStatus.StatusParameters.Add(new { splitPlanParameter.Key, Value = (int)splitPlanParameter.Value });
            }

            // Parse subsystemPlan
            if (subsystemPlanParameter != null)
            {
                diagnosticStatus.StatusParameters.Add(new { subsystemPlanParameter.Key, Value = (int)subsystemPlanParameter.Value });
            }

            // Parse Remaining Parameters - Lock/Dwell
            foreach (var parameter in diagnostic.Parameters)
            {
                // Unlike the Find lookups, this loop keeps every parameter whose key is LOCK or
                // DWELL, so a repeated key adds one entry per occurrence. Value is copied without
                // any cast.
                switch (parameter.Key)
                {                    
                    case "LOCK":
                    case "DWELL":
                        diagnosticStatus.StatusParameters.Add(new { parameter.Key, parameter.Value });
                        break;
                    default:
                        break;
                }
            }

            // Parse Alarms
            if (alarms != null)
            {
                // Only alarms on the diagnostic's own asset whose EndTime is null are included.
                // ToList materialises the filtered set before ForEach adds each one.
                alarms.Items.Where(x => x.AssociatedAsset == diagnostic.AssociatedAsset && x.EndTime == null).ToList().ForEach(alarm =>
                {
                    // Each alarm has the same shape as in the list overload, so both outputs stay
                    // interchangeable for the receiver.
                    dynamic omniaAlarm = new
                    {
                        Code = alarm.Code,
                        Description = alarm.Description,
                        StartTime = alarm.StartTime,
                        AlarmParameters = new List<dynamic>()
                    };

                    if (alarm.Parameters != null)
                    {
                        // Alarm parameter values are sent as text; a null value stays null.
                        alarm.Parameters.ToList().ForEach(par => omniaAlarm.AlarmParameters.Add(new { par.Key, Value = par.Value?.ToString() }));
                    }

                    diagnosticStatus.Alarms.Add(omniaAlarm);
                });
            }

            // Returned as dynamic, so callers reach AcquisitionTime, Alarms and StatusParameters
            // by name at run time.
            return diagnosticStatus;
        }

        /// <summary>
        /// Parse for a List of Alarms
        /// </summary>
        public dynamic Parse(List<Alarm> alarms)
        {             
            // Alarms are wrapped in an object with an Alarms list so the output matches the Alarms
            // member of the diagnostic result. A null input yields an empty list rather than null.
            dynamic alarmsCollection = new
            {                 
                Alarms = new List<dynamic>()
            };

            if (alarms != null)
            {   
                // No asset filter is applied here: every alarm in the list with a null EndTime is
                // included, whatever asset it belongs to.
                alarms.Where(x => x.EndTime == null).ToList().ForEach(alarm =>
                {
                    dynamic omniaAlarm = new
                    {
                        Code = alarm.Code,
                        Description = alarm.Description,
                        StartTime = alarm.StartTime,
                        AlarmParameters = new List<dynamic>()
                    };

                    if (alarm.Parameters != null)
                    {
                        alarm.Parameters.ToList().ForEach(par => omniaAlarm.AlarmParameters.Add(new { par.Key, Value = par.Value?.ToString() }));
                    }

                    alarmsCollection.Alarms.Add(omniaAlarm);
                });
            }

            return alarmsCollection;
        }

        /// <summary>
        /// Method used to convert from a model status to a OMNIA status.
        /// </summary>
        /// <param name="status">Status in the model.</param>
        /// <returns>Status for OMNIA platform.</returns>
        private static string ParseStatus(WellKnownTrafficLightControllerStatusType status)
        {
            // Each handled member maps to an upper-case label that the receiver matches as an
            // exact string, so the text must stay as written. Online maps to "ON" rather than to
            // its own name.
            switch (status)
            {
                case WellKnownTrafficLightControllerStatusType.NoInfo:
                    return "NO_INFO";
                case WellKnownTrafficLightControllerStatusType.Online:
                    return "ON";
                case WellKnownTrafficLightControllerStatusType.PowerUp:
                    return "POWER_UP";
                case WellKnownTrafficLightControllerStatusType.Dark:
                    return "DARK";
                case WellKnownTrafficLightControllerStatusType.Flash:
                    return "FLASH";
                case WellKnownTrafficLightControllerStatusType.PartialFlash:
                    return "PARTIAL_FLASH";
                case WellKnownTrafficLightControllerStatusType.AllRed:
                    return "ALL_RED";
                case WellKnownTrafficLightControllerStatusType.FailureModeDark:
                    return "FAILURE_MODE_DARK";
                case WellKnownTrafficLightControllerStatusType.FailureModeFlash:
                    return "FAILURE_MODE_FLASH";
                case WellKnownTrafficLightControllerStatusType.PartialDark:
                    return "PARTIAL_DARK";

                case WellKnownTrafficLightControllerStatusType.Timeout:
                    return "TIMEOUT";
                case WellKnownTrafficLightControllerStatusType.Error:
                    return "ERROR";
                case WellKnownTrafficLightControllerStatusType.Busy:
                    return "BUSY";
                case WellKnownTrafficLightControllerStatusType.Blocked:
                    return "BLOCKED";

                case WellKnownTrafficLightControllerStatusType.ErrorInTranslate:
                    return "ERROR_IN_TRASLATE";
                // Any other value, including an int cast to the enum that names no case here,
                // returns null rather than throwing.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Method used to convert from a model Mode to a OMNIA mode.
        /// </summary>
        /// <param name="operativeMode">Mode in the model.</param>
        /// <returns>Mode for OMNIA platform.</returns>
        private static string ParseMode(WellKnownTrafficLightControllerOperativeModeType operativeMode)
        {
            // Uses the same scheme as ParseStatus; NoInfo, PowerUp and ErrorInTranslate produce
            // the same labels as their status counterparts.
            switch (operativeMode)
            {
                case WellKnownTrafficLightControllerOperativeModeType.NoInfo:
                    return "NO_INFO";
                case WellKnownTrafficLightControllerOperativeModeType.Manual:
                    return "MANUAL";
                case WellKnownTrafficLightControllerOperativeModeType.Linked:
                    return "LINKED";
                case WellKnownTrafficLightControllerOperativeModeType.Isolated:
                    return "ISOLATED";
                case WellKnownTrafficLightControllerOperativeModeType.Coordinated:
                    return "COORDINATED";
                case WellKnownTrafficLightControllerOperativeModeType.ControlledManualMode:
                    return "CONTROLLED_MANUAL_MODE";
                case WellKnownTrafficLightControllerOperativeModeType.Centralised:
                    return "CENTRALISED";
                case WellKnownTrafficLightControllerOperativeModeType.ControlledLocalMode:
                    return "CONTROLLED_LOCAL_MODE";
                case WellKnownTrafficLightControllerOperativeModeType.Forced:
                    return "FORCED";
                case WellKnownTrafficLightControllerOperativeModeType.Failure:
                    return "FAILURE";
                case WellKnownTrafficLightControllerOperativeModeType.TrafficBased:
                    return "TRAFFIC_BASED";
                case WellKnownTrafficLightControllerOperativeModeType.PowerUp:
                    return "POWER_UP";
                case WellKnownTrafficLightControllerOperativeModeType.Emergency:
                    return "EMERGENCY";

                case WellKnownTrafficLightControllerOperativeModeType.ErrorInTranslate:
                    return "ERROR_IN_TRASLATE";

                // Unhandled modes return null, and the caller still adds the OPERATING_MODE entry
                // with that null Value.
                default:
                    return null;
            }
        }
    }
}
