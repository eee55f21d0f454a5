/*
 * Binds the "ScatsAdapter" configuration section into one settings object for the adapter. It
 * holds licence and login values, message broker topic names, timer intervals, feature switches
 * and the nested Omnia REST settings. Apart from SystemUid, every member is an auto-property that
 * keeps the value exactly as it was loaded.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config
{
    using System.Collections.Generic;
    using Braroro.Elvovia.TC.Libs.Abstractions.Config;
    using Braroro.Elvovia.TC.Libs.Abstractions.Rest;

    [ConfigSection("ScatsAdapter")]
    public class ScatsAdapterConfig : IScatsAdapterConfig
    {
        /// <summary>
        /// Backing field for SystemUid, so that the stored value is always the lowercased form of
        /// what was assigned.
        /// </summary>
        private string _SystemUid;
        public string LicenceUsername { get; set; }

        public string LicenceKey { get; set; }

        public byte UserId { get; set; }

        public string Password { get; set; }

        public string ScatsVersion { get; set; }

        public string SystemUid
        {
            get => _SystemUid;
            // Lowercasing on assignment lets later comparisons ignore case: "Site-A1" is stored as
            // "site-a1". Assigning null throws a NullReferenceException, because ToLower is called
            // on it.
            set => _SystemUid = value.ToLower();
        }

        /// <summary>
        /// There is no initializer, so this is null until the configuration supplies a list.
        /// </summary>
        public List<string> Queues { get; set; }

        public string MessageBrokerTopicSendSignalFeedback { get; set; }

        public string MessageBrokerTopicSendEmergencyNotification { get; set; }

        public string MessageBrokerTopicSendDetectorCount { get; set; }

        public string MessageBrokerTopicSendAlarm { get; set; }

        public string MessageBrokerTopicSendDiagnosticStatus { get; set; }

        public string MessageBrokerTopicSendToAssetManager { get; set; }

        public int ReconnectInterval { get; set; }

        public int DateTimeRequestInterval { get; set; }

        public int ResendControllerStatusInterval { get; set; }

        public int ResendControllersAnagraphicInterval { get; set; }

        public int ResendControllersAnagraphicOffset { get; set; }

        public int SignalFeedbackPeriod { get; set; }

        public bool AutoSendSignalFeedbackRequest { get; set; }

        public bool AutoSendControllerDiagnosticRequest { get; set; }

        public string ControllerDiagnosticApi { get; set; }
        
        public string DetectorDiagnosticApi { get; set; }

        public bool SendToOmniaServer { get; set; }

        /// <summary>
        /// Nested settings object whose class also implements IRestClientConfiguration, so it can
        /// configure a REST client directly. It is null if the section has no such entry.
        /// </summary>
        public OmniaRestConfig OmniaRest { get; set; }

        public string ControllerAlarmsApi { get; set; }

        public string ControllerAlarmsApiToken { get; set; }

        public bool AlignActionLists { get; set; }
        
        public bool DeleteAnagraphic { get; set; }

        public int LogSite { get; set; }

        /// <summary>
        /// No other setting states its unit in its name, so the units of the other interval values
        /// come from whoever consumes them.
        /// </summary>
        public int WatchDogTimeoutInSeconds { get; set; }
        
        public bool EnableAssetAlignment { get; set; }
        public bool RequestSubsystemStatus { get; set; }
    }
}
