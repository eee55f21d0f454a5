/*
 * Settings for the SCATS adapter: licence and login credentials, the message broker topic names
 * for each kind of outgoing message, timer intervals, feature switches and external API endpoints.
 * SiteStatusAgent reads MessageBrokerTopicSendDiagnosticStatus and MessageBrokerTopicSendAlarm on
 * every send, so the topic used is whatever those properties return at that moment. Every property
 * has a setter, so any holder of the interface can change a value while the adapter runs.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config
{
    public interface IScatsAdapterConfig
    {
        string LicenceUsername { get; set; }

        string LicenceKey { get; set; }

        string ScatsVersion { get; set; }

        /// <summary>
        /// ScatsConstants.MaxUserId gives 200 as the inclusive maximum for user ids, which lies
        /// inside this byte's 0–255 range.
        /// </summary>
        byte UserId { get; set; }

        string Password { get; set; }

        string SystemUid { get; set; }

        List<string> Queues { get; set; }

        string MessageBrokerTopicSendSignalFeedback { get; set; }

        string MessageBrokerTopicSendDetectorCount { get; set; }

        string MessageBrokerTopicSendAlarm { get; set; }

        string MessageBrokerTopicSendDiagnosticStatus { get; set; }

        string MessageBrokerTopicSendToAssetManager { get; set; }

        string MessageBrokerTopicSendEmergencyNotification { get; set; }

        int ReconnectInterval { get; set; }

        int DateTimeRequestInterval { get; set; }

        int ResendControllerStatusInterval { get; set; }

        int ResendControllersAnagraphicInterval { get; set; }

        int ResendControllersAnagraphicOffset { get; set; }

        int SignalFeedbackPeriod { get; set; }

        bool AutoSendSignalFeedbackRequest { get; set; }

        bool AutoSendControllerDiagnosticRequest { get; set; }

        string ControllerDiagnosticApi { get; set; }

        string ControllerAlarmsApi { get; set; }

        string ControllerAlarmsApiToken { get; set; }

        string DetectorDiagnosticApi { get; set; }

        bool SendToOmniaServer { get; set; }

        bool AlignActionLists { get; set; }

        bool DeleteAnagraphic { get; set; }

        int LogSite { get; set; }
        int WatchDogTimeoutInSeconds { get; set; }
        bool EnableAssetAlignment { get; set; }
        bool RequestSubsystemStatus { get; set; }
    }
}
