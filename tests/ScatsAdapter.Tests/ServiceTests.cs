/*
 * Tests that start the adapter against a ScatsPeer inside a ServiceHost and check the messages the
 * peer then receives. The tests cover how the factory resolves agents under different settings,
 * licence validation with retries and reconnection, and that the receive path keeps working after
 * error, unknown and watchdog frames. Each test disposes its peer and host through using blocks,
 * so no connection or background work carries into the next test.
 */
using System.Collections.Generic;
using System.Threading;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Agents;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Omnia;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tests
{
    /// <summary>
    /// Start, licence validation and logon, other replies.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void FactoryBuildsTheServiceWithItsAgents()
        {
            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, null))
            {
                Assert.NotNull(host.Adapter);
                Assert.IsType<SiteStatusAgent>(host.Factory.Resolve<ISiteStatusAgent>());
                Assert.IsType<SignalGroupAgent>(host.Factory.Resolve<IAssetAgent>(AssetType.SignalGroup.ToString()));
                Assert.IsType<TrafficDetectorAgent>(host.Factory.Resolve<IAssetAgent>(AssetType.TrafficDetector.ToString()));
                // Two resolutions of the Phase agent must give the same instance, so the factory
                // holds that agent as a single shared object.
                Assert.Same(host.Factory.Resolve<IAssetAgent>(AssetType.Phase.ToString()), host.Factory.Resolve<IAssetAgent>(AssetType.Phase.ToString()));
            }

            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, null, new Dictionary<string, string> { ["ScatsAdapter:SendToOmniaServer"] = "true" }))
            {
                // With SendToOmniaServer set to "true", the site status agent resolves to
                // OmniaCommunicator instead of SiteStatusAgent.
                Assert.IsType<OmniaCommunicator>(host.Factory.Resolve<ISiteStatusAgent>());
            }
        }

        [Fact]
        public void ConnectsValidatesAndReconnectsAfterADrop()
        {
            using (var peer = new ScatsPeer(ValidationStatus.InvalidLicence))
            using (var host = new ServiceHost(peer, null))
            {
                host.Start();
                peer.WaitFor(MessageType.LicenceValidation);

                // The drop comes from the client side. The count is read afterwards, so waiting
                // for one more validation proves that the reconnect sent the licence again.
                host.Factory.Resolve<ITcpClient>().DisconnectAsync();
                var before = peer.Received(MessageType.LicenceValidation).Count;
                peer.WaitFor(MessageType.LicenceValidation, before + 1, 5000);
            }
        }

        [Fact]
        public void RefusedLicenceSendsNothingElseAndSuccessStartsTheRequests()
        {
            using (var peer = new ScatsPeer(ValidationStatus.InvalidLicence))
            using (var host = new ServiceHost(peer, null))
            {
                host.Start();
                // While the licence is refused, a second validation attempt must arrive within
                // 5000 ms. Neither date/time nor detector count requests may be sent in the
                // meantime.
                peer.WaitFor(MessageType.LicenceValidation, 2, 5000);
                Assert.Empty(peer.Received(MessageType.DateTime));
                Assert.Empty(peer.Received(MessageType.DetectorCount));

                // Once the peer's reply changes to Success, the next attempt passes and the
                // requests begin.
                peer.Validation = ValidationStatus.Success;
                peer.WaitFor(MessageType.DateTime);
                peer.WaitFor(MessageType.DetectorCount);
            }
        }

        [Fact]
        public void ErrorAndUnknownRepliesLeaveTheReceivePathWorking()
        {
            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, null))
            {
                host.Start();
                peer.WaitFor(MessageType.DateTime);

                // An error reply, an unhandled notes message and a watchdog are sent in turn. None
                // of them may lead to a logon.
                peer.Send(Frames.Frame(MessageType.Error, (byte)MessageType.Dwell, 1));
                peer.Send(Frames.Frame(MessageType.SystemAndSiteNotes, 1, 2, 3));
                peer.Send(Frames.Frame(MessageType.WatchDog));
                Assert.Empty(peer.Received(MessageType.UserLogOn));

                // A date/time reply after those frames still brings the logon and then the site
                // status request, which shows the receive path survived them.
                peer.Send(Frames.DateTime(System.DateTime.Now));
                peer.WaitFor(MessageType.UserLogOn);
                peer.WaitFor(MessageType.SiteStatus);
            }
        }
    }
}
