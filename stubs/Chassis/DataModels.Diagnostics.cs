// Stand-in for the in-house chassis: platform data models, diagnostic status and alarms, with the
// well-known parameter keys and values.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class DiagnosticStatus
    {
        public string AssociatedAsset { get; set; }

        public DateTime StatusTime { get; set; }

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }

    [JsonObject]
    public class DiagnosticStatusCollection : IEnumerable<DiagnosticStatus>
    {
        public List<DiagnosticStatus> Items { get; set; } = new List<DiagnosticStatus>();

        public IEnumerator<DiagnosticStatus> GetEnumerator()
        {
            return (this.Items ?? new List<DiagnosticStatus>()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public class Alarm
    {
        public string ExternalId { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string AssociatedAsset { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }

    [JsonObject]
    public class AlarmCollection : IEnumerable<Alarm>
    {
        public List<Alarm> Items { get; set; } = new List<Alarm>();

        public IEnumerator<Alarm> GetEnumerator()
        {
            return (this.Items ?? new List<Alarm>()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    // Diagnostic parameter keys, written as ((int)key).ToString().
    public enum WellKnownDiagnosticParameters
    {
        Status = 1,
        OperatingMode = 2,
        PlanProgressId = 3,
        OffsetPlan = 4,
    }

    // Aligned with WellKnownDiagnosticParameters: State shares the Status key.
    public enum ReportStatusType
    {
        CommStatus = 0,
        State = 1,
    }

    public enum CommunicationStatus
    {
        NoInfo = 0,
    }

    public enum Status
    {
        None = 0,
    }

    public enum WellKnownTrafficLightControllerStatusType
    {
        NoInfo = 0,
        Online,
        PowerUp,
        Dark,
        Flash,
        PartialFlash,
        AllRed,
        FailureModeDark,
        FailureModeFlash,
        PartialDark,
        Timeout,
        Error,
        Busy,
        Blocked,
        ErrorInTranslate,
    }

    public enum WellKnownTrafficLightControllerOperativeModeType
    {
        NoInfo = 0,
        Manual,
        Linked,
        Isolated,
        Coordinated,
        ControlledManualMode,
        Centralised,
        ControlledLocalMode,
        Forced,
        Failure,
        TrafficBased,
        PowerUp,
        Emergency,
        ErrorInTranslate,
    }

    public enum SignalGroupColors
    {
        Unknown = 0,
        Green = 1,
    }
}
