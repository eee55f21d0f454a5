/*
 * Holds the REST connection settings for the Omnia server as plain settable properties. Through
 * IRestClientConfiguration, one instance can also be handed to a shared REST client.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config
{
    using Braroro.Elvovia.TC.Libs.Abstractions.Config;
    using Braroro.Elvovia.TC.Libs.Abstractions.Rest;

    /// <summary>
    /// The section is registered by the IOmniaRestConfig interface type, not by a name string as
    /// ScatsAdapterConfig does.
    /// </summary>
    [ConfigSectionAttribute(typeof(IOmniaRestConfig))]
    public class OmniaRestConfig : IOmniaRestConfig, IRestClientConfiguration
    {
        public string BaseAddress { get; set; }
        public int Timeout { get; set; }
        public bool BypassHttps { get; set; }
        public bool UseHttps { get; set; }
        public string SecurityCertificationPath { get; set; }
        public string SecurityCertificationPassword { get; set; }
    }
}
