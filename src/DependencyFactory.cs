/*
 * Sets up the adapter's dependency container with configuration, message parsers, one asset agent
 * per asset type, the hosted adapter service and an asset memory starter. The site status agent is
 * chosen later, by an initialize action that reads SendToOmniaServer from the resolved
 * configuration.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    using Braroro.Elvovia.Libs.DependencyInjection;
    using Braroro.Elvovia.TC.Libs.Abstractions.Config;
    using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
    using Braroro.Elvovia.TC.Libs.DataModels;
    using Braroro.Elvovia.TC.Libs.MemoryStorage;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Agents;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Omnia;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            this.RegisterConfig<IScatsAdapterConfig, ScatsAdapterConfig>();

            this.RegisterType<ITcpMessageParser, TcpMessageParser>();
            this.RegisterType<IDiagnosticStatusParser, DiagnosticStatusParser>();
            this.RegisterTypeAsSingleton<ICommandMessageParser, CommandMessageParser>();

            // Asset agents  
            this.RegisterTypeAsSingleton<IAssetAgent, SignalGroupAgent>(AssetType.SignalGroup.ToString());
            this.RegisterTypeAsSingleton<IAssetAgent, TrafficDetectorAgent>(AssetType.TrafficDetector.ToString());
            this.RegisterTypeAsSingleton<IAssetAgent, PhaseAgent>(AssetType.Phase.ToString());

            this.RegisterService<ScatsAdapter>();

            this.RegisterType<IMemoryEntityStarter, MemoryEntityStarter<Asset>>(nameof(Asset));

            this.AddInitializeAction(() =>
            {
                // The config is resolved inside this action rather than at registration time, so
                // the action relies on the IScatsAdapterConfig registration made above.
                if (this.Resolve<IScatsAdapterConfig>().SendToOmniaServer)
                {
                    this.RegisterType<ISiteStatusAgent, OmniaCommunicator>();
                }
                else
                {
                    this.RegisterType<ISiteStatusAgent, SiteStatusAgent>();
                }
            });
        }
    }
}
