/*
 * Publishes site diagnostics and alarms to the message broker, each on a topic name read from the
 * adapter configuration at the moment of sending. The constructor rejects null dependencies, so
 * both Send methods can use the broker and config without further checks. The alarm overload logs
 * a one-line summary of the batch before it publishes.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using System;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Agents
{
  using static Libs.Abstractions.Logging.Logger;

    public class SiteStatusAgent : ISiteStatusAgent
    {
        private readonly IMessageBroker messageBroker;
        private readonly IScatsAdapterConfig config;

        public SiteStatusAgent(
            IMessageBroker messageBroker,
            IScatsAdapterConfig config)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public void Send(DiagnosticStatusCollection diagnostics, AlarmCollection alarms)
        {
            messageBroker.Send(config.MessageBrokerTopicSendDiagnosticStatus, diagnostics);
        }

        public void Send(AlarmCollection alarms)
        {
            // Logs each alarm as site id, code and status, where status depends only on EndTime:
            // an alarm with an EndTime logs as disactivated, and one without logs as activated.
            Debug("Site status alarms: " + string.Join(",", 
              alarms.Select(x=>"{Site="+ x.ExternalId +", alarm="+ x.Code +", status ="
                + (x.EndTime.HasValue ? "disactivated":"activated") +"}")));

            messageBroker.Send(config.MessageBrokerTopicSendAlarm, alarms);
        }
    }
}
