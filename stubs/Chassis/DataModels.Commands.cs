// Stand-in for the in-house chassis: platform data models, commands received from the broker.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public interface IMessageParameters<T>
    {
        IEnumerable<Tuple<TKey, object>> ToTuples<TKey>(Func<string, TKey> keyParser);
    }

    public class Parameter
    {
        public Parameter()
        {
        }

        public Parameter(string key, object value)
        {
            this.Key = key;
            this.Value = value;
        }

        public string Key { get; set; }

        public object Value { get; set; }
    }

    public enum CommandType
    {
        ActionListRequest,
        AlignCommand,
        DwellRequest,
        FreezeDwellRequest,
        IncidentPlanRequest,
        SiteStatusRequestCommand,
        StartTrigger,
        StopTrigger,
        SiteSignalFeedback,
        SiteStatusMonitoring,
        StopSiteSignalFeedback,
    }

    public class Command : IMessageParameters<Parameter>
    {
        public string AssociatedSystem { get; set; }

        public string AssociatedAsset { get; set; }

        public CommandType Type { get; set; }

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();

        public DateTime? StopTime { get; set; }

        public IEnumerable<Tuple<TKey, object>> ToTuples<TKey>(Func<string, TKey> keyParser)
        {
            return (this.Parameters ?? new List<Parameter>()).Select(p => Tuple.Create(keyParser(p.Key), p.Value)).ToList();
        }
    }

    public class CommandCollection
    {
        public List<Command> Items { get; set; } = new List<Command>();
    }

    public class EmergencyCommand
    {
        public string AssociatedSystem { get; set; }

        public string AssociatedAsset { get; set; }

        public int Action { get; set; }

        public int Duration { get; set; }
    }

    public class EmergencyNotification
    {
    }
}
