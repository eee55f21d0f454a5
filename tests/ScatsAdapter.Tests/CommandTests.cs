/*
 * Runs the whole service against the fake SCATS peer and checks which frames each operator command
 * makes it send. Each test starts a ServiceHost, which gets a broker publisher from Probe and is
 * taken past its first date/time reply by StartAuthenticated. The test then publishes commands on
 * the service's queue and waits at the peer for frames of a given type. Site ids travel as
 * big-endian words, so 301 is 1, 45 and 307 is 1, 51. Expected bytes are compared after the header
 * and some leading body bytes are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tests
{
    /// <summary>
    /// Operator commands, site monitoring and fast signal feedback, emergency, and the refusals.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Six controllers, sites 301 to 305 and 307 with external ids site-n, plus intersection
        /// int-306, known only by its code 306. Site 308 has no asset.
        /// </summary>
        private static readonly Asset[] Assets = new[] { 301, 302, 303, 304, 305, 307 }
            .Select(n => new Asset { Uid = "tlc-" + n, ExternalId = "site-" + n, SystemUid = "scats", Type = AssetType.TrafficLightController })
            .Append(new Asset { Uid = "int-306", Code = "306", SystemUid = "scats", Type = AssetType.Intersection })
            .ToArray();

        [Fact]
        public void DwellActionListLocksAndTrimsAndIncidentPlanCommandsSendTheirFrames()
        {
            using (var peer = new ScatsPeer())
            using (var host = Started(peer))
            {
                Publish(host,
                    Cmd(CommandType.DwellRequest, "tlc-301", ("PREFERRED_DWELL_PHASE", "b"), ("DWELL_DURATION", 60)),
                    Cmd(CommandType.ActionListRequest, "tlc-301", ("ACTION", 7)),
                    Cmd(CommandType.FreezeDwellRequest, "tlc-301", ("CYCLE_LENGTH_PLAN", 5), ("SUBSYSTEM_PLAN", 3)),
                    Cmd(CommandType.IncidentPlanRequest, null, ("ACTIVE", true), ("ON_ACTION", 12), ("OFF_ACTION", 13), ("INCIDENT_PLAN_ID", 77), ("DURATION", 30)));
                // Published in its own collection after the first four, so it becomes the second
                // LocksAndTrims frame the peer gets.
                var timed = Cmd(CommandType.FreezeDwellRequest, "tlc-301", ("CYCLE_LENGTH_PLAN", 6));
                timed.StopTime = DateTime.UtcNow.AddMinutes(10.5);
                Publish(host, timed);

                // After five skipped bytes come site 301, phase b sent as 2, and the duration 60
                // in the last word.
                Assert.Equal(new byte[] { 1, 45, 2, 0, 0, 60 }, peer.WaitFor(MessageType.Dwell).Skip(5).ToArray());
                // Request type byte 1, site 301, then action 7 as a word.
                Assert.Equal(new byte[] { 1, 1, 45, 0, 7 }, peer.WaitFor(MessageType.ActionList).Skip(3).ToArray());
                // The freeze dwell goes out as a LocksAndTrims frame for site 301, with cycle
                // length plan 5 as the word 0, 5.
                Assert.Equal(new byte[] { 1, 1, 1, 45, 3, 0, 5, 255, 255, 4, 255, 255 }, peer.WaitFor(MessageType.LocksAndTrims).Skip(4).ToArray());
                var incident = peer.WaitFor(MessageType.IncidentPlan);
                // One byte at offset 4, then the last ten: on action 12, plan id 77 as four bytes,
                // off action 13 and duration 30, each big-endian.
                Assert.Equal(new byte[] { 5, 0, 12, 0, 0, 0, 77, 0, 13, 0, 30 }, incident.Skip(4).Take(1).Concat(incident.TakeLast(10)).ToArray());
                // The timed freeze carries cycle length plan 6 and ends in the word 11, which is
                // what a stop time 10.5 minutes ahead turns into.
                Assert.Equal(new byte[] { 1, 1, 1, 45, 1, 0, 6, 0, 11 }, peer.WaitFor(MessageType.LocksAndTrims, 2).Skip(4).ToArray());
            }
        }

        [Fact]
        public void SiteStatusCommandsAddTheirSitesAndMergeThemIntoThePersistentRequest()
        {
            using (var peer = new ScatsPeer())
            using (var host = Started(peer))
            {
                // Monitoring for 302 and signal feedback for 303 both go into one site status
                // request.
                Publish(host, Cmd(CommandType.SiteStatusRequestCommand, null), Cmd(CommandType.SiteStatusMonitoring, "tlc-302"), Cmd(CommandType.SiteSignalFeedback, "tlc-303"));
                // Each site is followed by its flags word: 0x8103 for monitoring and 0x8034 for
                // signal feedback.
                WaitForFrame(peer, Frames.Frame(MessageType.SiteStatus, 0x35, 1, 46, 0x81, 0x03, 1, 47, 0x80, 0x34));

                Publish(host, Cmd(CommandType.SiteStatusRequestCommand, null), Cmd(CommandType.SiteSignalFeedback, "tlc-302"));
                // This request holds only 302 with the feedback flags, without the monitoring
                // flags sent before.
                WaitForFrame(peer, Frames.Frame(MessageType.SiteStatus, 0x35, 1, 46, 0x80, 0x34));

                var count = peer.Received(MessageType.SiteStatus).Count;
                // Takes the next site status frame after all those received so far, which is the
                // persistent request the service repeats.
                var persistent = peer.WaitFor(MessageType.SiteStatus, count + 1);
                // After the header come three prefix bytes, then the site entries.
                Assert.Equal(new byte[] { 0x37, 0xC1, 0x37 }, persistent.Skip(3).Take(3).ToArray());
                // Each entry from byte 6 on is four bytes: the site word, then the flags word.
                var sites = Enumerable.Range(0, (persistent.Length - 6) / 4).Select(i => persistent.Skip(6 + 4 * i).ToArray())
                    .ToDictionary(s => s[0] << 8 | s[1], s => s[2] << 8 | s[3]);
                // Site 302 holds both earlier flag words ORed: 0x8103 | 0x8034 = 0x8137. Site 303
                // keeps 0x8034.
                Assert.Equal(new Dictionary<int, int> { [302] = 0x8137, [303] = 0x8034 }, sites);
            }
        }

        [Fact]
        public void SignalFeedbackTriggersKeepTheFastPollList()
        {
            // A one-second signal feedback period makes the fast poll frame repeat within the
            // wait.
            using (var peer = new ScatsPeer())
            using (var host = Started(peer, ("ScatsAdapter:SignalFeedbackPeriod", "1")))
            {
                Publish(host, Cmd(CommandType.StartTrigger, null), Cmd(CommandType.SiteSignalFeedback, "tlc-304"), Cmd(CommandType.SiteSignalFeedback, "tlc-305"));
                // Two identical frames listing 304 (1, 48) and 305 (1, 49) show that the request
                // is repeated.
                WaitForFrame(peer, Frames.Frame(MessageType.SiteStatus, 0x33, 0x81, 0x37, 1, 48, 1, 49), 2);

                Publish(host, Cmd(CommandType.StopTrigger, null), Cmd(CommandType.StopSiteSignalFeedback, "tlc-304"));
                // After 304 is stopped, the same frame lists only 305.
                WaitForFrame(peer, Frames.Frame(MessageType.SiteStatus, 0x33, 0x81, 0x37, 1, 49));
            }
        }

        [Fact]
        public void EmergencyCommandDwellsTheIntersectionsSiteAndDurationZeroEndsIt()
        {
            using (var peer = new ScatsPeer())
            using (var host = Started(peer))
            {
                // An empty AssociatedSystem is accepted. The intersection int-306 is dwelled on
                // site 306 (1, 50) with phase 3 and duration 60.
                host.Publisher.Send(host.Queue, new EmergencyCommand { AssociatedSystem = "", AssociatedAsset = "int-306", Action = 3, Duration = 60 });
                Assert.Equal(new byte[] { 1, 50, 3, 0, 0, 60 }, peer.WaitFor(MessageType.Dwell).Skip(5).ToArray());

                host.Publisher.Send(host.Queue, new EmergencyCommand { AssociatedSystem = "scats", AssociatedAsset = "int-306", Action = 3, Duration = 0 });
                // Duration 0 sends a dwell for the same site with phase 0 and duration 0.
                Assert.Equal(new byte[] { 1, 50, 0, 0, 0, 0 }, peer.WaitFor(MessageType.Dwell, 2).Skip(5).ToArray());
            }
        }

        [Fact]
        public void UnknownAssetsOtherSystemsAndActionListsAlreadyDoneSendNothing()
        {
            using (var peer = new ScatsPeer())
            using (var host = Started(peer))
            {
                // Action list replies for site 307: numbers 5 and 9 under info 0x01, and number 6
                // under info 0x11.
                peer.Send(Frames.Frame(MessageType.ActionList, 0x01, 1, 51, 0, 5, 0, 9));
                peer.Send(Frames.Frame(MessageType.ActionList, 0x11, 1, 51, 0, 6));
                // The reply for 308 is sent last, so once it is stored, the two replies before it
                // have been read.
                peer.Send(Frames.Frame(MessageType.ActionList, 0x01, 1, 52, 0, 1));
                peer.WaitUntil(() => ScatsAdapter.GetSiteStatusMemory(308).RequestedActionList == 1, "action list reply not stored");

                var other = Cmd(CommandType.DwellRequest, "tlc-307", ("PREFERRED_DWELL_PHASE", "A"));
                other.AssociatedSystem = "other";
                // Each of these is refused: another system, an unknown asset, a dwell on an
                // intersection, and action list 5, which the stored reply already holds.
                Publish(host, other,
                    Cmd(CommandType.DwellRequest, "nope", ("PREFERRED_DWELL_PHASE", "A")),
                    Cmd(CommandType.DwellRequest, "int-306", ("PREFERRED_DWELL_PHASE", "A")),
                    Cmd(CommandType.ActionListRequest, "tlc-307", ("ACTION", 5)));
                // Emergency commands from another system, or naming a controller instead of an
                // intersection, send nothing.
                host.Publisher.Send(host.Queue, new EmergencyCommand { AssociatedSystem = "other", AssociatedAsset = "int-306", Action = 1, Duration = 10 });
                host.Publisher.Send(host.Queue, new EmergencyCommand { AssociatedSystem = "scats", AssociatedAsset = "tlc-307", Action = 1, Duration = 10 });
                Publish(host, Cmd(CommandType.DwellRequest, "tlc-307", ("PREFERRED_DWELL_PHASE", "D"), ("DWELL_DURATION", 10)));

                // Site 307, and phase D sent as 4.
                Assert.Equal(new byte[] { 1, 51, 4 }, peer.WaitFor(MessageType.Dwell).Skip(5).Take(3).ToArray());
                // The valid dwell was published last, so a single Dwell frame means none of the
                // earlier commands produced one.
                Assert.Single(peer.Received(MessageType.Dwell));
                Assert.Empty(peer.Received(MessageType.ActionList));
            }
        }

        private static ServiceHost Started(ScatsPeer peer, params (string Key, string Value)[] settings)
        {
            // Probe with no topics only creates the Publisher that Publish needs, so it runs
            // before the service starts.
            var host = new ServiceHost(peer, Assets, settings.ToDictionary(s => s.Key, s => s.Value));
            host.Probe();
            host.StartAuthenticated();
            return host;
        }

        /// <summary>
        /// AssociatedSystem scats matches the assets' SystemUid, and the parameters keep their
        /// order.
        /// </summary>
        private static Command Cmd(CommandType type, string asset, params (string Key, object Value)[] parameters) =>
            new Command { AssociatedSystem = "scats", AssociatedAsset = asset, Type = type, Parameters = parameters.Select(p => new Parameter(p.Key, p.Value)).ToList() };

        /// <summary>
        /// All commands travel in one CommandCollection message.
        /// </summary>
        private static void Publish(ServiceHost host, params Command[] commands) =>
            host.Publisher.Send(host.Queue, new CommandCollection { Items = commands.ToList() });

        /// <summary>
        /// Counts received site status frames equal byte for byte to the expected one; a count
        /// above 1 waits for repeats.
        /// </summary>
        private static void WaitForFrame(ScatsPeer peer, byte[] frame, int count = 1) =>
            peer.WaitUntil(() => peer.Received(MessageType.SiteStatus).Count(f => f.SequenceEqual(frame)) >= count, "frame " + BitConverter.ToString(frame) + " expected");
    }
}
