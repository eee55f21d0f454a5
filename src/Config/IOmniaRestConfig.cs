namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config
{
    using Braroro.Elvovia.TC.Libs.Abstractions.Rest;

    /// <summary>
    /// REST settings of the platform server that OmniaCommunicator posts the diagnostics to.
    /// </summary>
    public interface IOmniaRestConfig : IRestClientConfiguration
    {
    }
}
