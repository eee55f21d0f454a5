/*
 * Drives the service's start-up and periodic traffic with the fake peer. The service first queries
 * the database and requests date/time. Only a date/time reply leads on to logon and to the site
 * and subsystem status requests, and logon repeats until a reply grants it. A watchdog test lets
 * the peer go silent and expects a no-info diagnostic and a restart of validation and requests; a
 * detector count test checks which counts become measurements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tests
{
    /// <summary>
    /// Date/time and periodic site status requests, watchdog, detector counts.
    /// </summary>
    public class PollingTests
    {
        [Fact]
        public void FirstDateTimeReplyStartsLogonUntilAuthorizedAndPeriodicSiteStatus()
        {
            var settings = new Dictionary<string, string>
            {
                ["ScatsAdapter:EnableAssetAlignment"] = "true",
                ["ScatsAdapter:RequestSubsystemStatus"] = "true",
            };
            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, null, settings))
            {
                host.Start();
                peer.WaitFor(MessageType.DatabaseQuery);
                peer.Send(Query("3\u000bNorth"));
                // Waiting for a second date/time request gives the service time to send anything
                // else it would send before a reply.
                peer.WaitFor(MessageType.DateTime, 2);
                Assert.Empty(peer.Received(MessageType.UserLogOn));
                Assert.Empty(peer.Received(MessageType.SiteStatus));
                Assert.Empty(peer.Received(MessageType.SubsystemStatus));

                // The first date/time reply starts logon and the periodic requests.
                peer.Send(Frames.DateTime(DateTime.Now));
                peer.WaitFor(MessageType.UserLogOn);
                // Subsystem request body after the header, sent because RequestSubsystemStatus is
                // set.
                Assert.Equal(new byte[] { 0, 1, 0x04 }, peer.WaitFor(MessageType.SubsystemStatus).Skip(3));
                Assert.Equal(new byte[] { 0x03, 0xC1, 0x37 }, peer.WaitFor(MessageType.SiteStatus).Skip(3));

                // A logon reply ending in 0xfe is not granted, so the service logs on again.
                peer.Send(Frames.Frame(MessageType.UserLogOn, 0, 1, 1, 0xfe));
                peer.WaitFor(MessageType.UserLogOn, 2);

                peer.Send(Frames.Frame(MessageType.UserLogOn, 0, 1, 1, 0));
                // After the granted reply, two more site status frames pass. The logon count taken
                // then must not have grown one frame later.
                peer.WaitFor(MessageType.SiteStatus, peer.Received(MessageType.SiteStatus).Count + 2);
                var logons = peer.Received(MessageType.UserLogOn).Count;
                peer.WaitFor(MessageType.SiteStatus, peer.Received(MessageType.SiteStatus).Count + 1);
                Assert.Equal(logons, peer.Received(MessageType.UserLogOn).Count);
            }
        }

        [Fact]
        public void SilentScatsSendsNoInfoForKnownSitesAndRestartsValidationAndRequests()
        {
            var assets = new[] { new Asset { Uid = "tlc-1", ExternalId = "site-1", Code = "1", SystemUid = "scats", Type = AssetType.TrafficLightController } };
            var settings = new Dictionary<string, string>
            {
                ["ScatsAdapter:EnableAssetAlignment"] = "true",
                ["ScatsAdapter:WatchDogTimeoutInSeconds"] = "1",
            };
            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, assets, settings))
            {
                // The probe subscribes before the service starts, so no diagnostic is missed.
                var probe = host.Probe("DiagnosticStatus");
                host.Start();
                // Watchdog frames keep the link alive until the service sends its first database
                // query.
                TalkUntil(peer, 1);
                peer.Send(Query(""));
                TalkUntil(peer, 2);
                // A non-last part of type 0x04 carries the column names; the last part carries the
                // row for intersection 1.
                peer.Send(Query("intno\u000bssno\u000bDescrip\u000bType", false, 0x04));
                peer.Send(Query("1\u000b1\u000bMain St\u000bHC"));
                // One validation so far; the second one checked below only comes after the
                // silence.
                Assert.Single(peer.Received(MessageType.LicenceValidation));

                // The peer now stays silent, and within eight seconds the service must report the
                // known site.
                var noInfo = probe.WaitFor<DiagnosticStatusCollection>(null, 8000);
                var item = Assert.Single(noInfo.Items);
                Assert.Equal("tlc-1", item.AssociatedAsset);
                // Both parameters, keys 0 and 1, are reported as 0.
                Assert.Equal(new[] { "0:0", "1:0" }, item.Parameters.Select(p => p.Key + ":" + Convert.ToInt32(p.Value)));

                // A second validation and a second detector count request show that the service
                // started over.
                peer.WaitFor(MessageType.LicenceValidation, 2);
                peer.WaitFor(MessageType.DetectorCount, 2);
            }
        }

        [Fact]
        public void DetectorCountsGiveOneVolumePerKnownDetectorAndNoneForMarkers()
        {
            var assets = new[] { 1, 2 }.Select(d => new Asset
            {
                Uid = "det-" + d, ExternalId = "trafficdetector-1-" + d, SystemUid = "scats", Type = AssetType.TrafficDetector,
            });
            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, assets))
            {
                var probe = host.Probe("DetectorCount");
                host.Start();
                // Byte 3, the first body byte of the first detector count request, asks to start
                // collection.
                Assert.Equal((byte)DetectorCountRequestType.StartCollection, peer.WaitFor(MessageType.DetectorCount)[3]);

                // Counts 65534 and 65535 produce no measurement collection.
                peer.Send(Counts((1, 65534), (2, 65535)));
                // Detector 9 has no asset, so only detectors 1 and 2 are reported.
                peer.Send(Counts((1, 12), (2, 34), (9, 56)));

                var counts = probe.WaitFor<MeasurementCollection>();
                Assert.Equal(new[] { "det-1:12", "det-2:34" }, counts.Items.Select(m => m.AssociatedAsset + ":" + m.Samples.Single().Value));
                Assert.All(counts.Items, m => Assert.Equal(MeasurementType.VehicleVolume, m.Type));
                // Only one collection arrived, so the first frame produced none.
                Assert.Single(probe.Received<MeasurementCollection>());
            }
        }

        private static void TalkUntil(ScatsPeer peer, int queries) => peer.WaitUntil(() =>
        {
            // A watchdog frame is sent on every 20 ms poll of the wait.
            peer.Send(Frames.Frame(MessageType.WatchDog));
            return peer.Received(MessageType.DatabaseQuery).Count >= queries;
        }, "no database query", 10000);

        private static byte[] Query(string text, bool last = true, byte type = 0) =>
            Frames.Frame(MessageType.DatabaseQuery, new byte[] { 1, 1, (byte)(type | (last ? 0x40 : 0)) }.Concat(Encoding.ASCII.GetBytes(text)).ToArray());

        private static byte[] Counts(params (byte Detector, ushort Count)[] detectors)
        {
            var now = DateTime.Now;
            // Day in bits 0-4, month from bit 5, years since 1970 from bit 9. The time word holds
            // the seconds halved, so odd seconds are lost.
            var date = now.Day | now.Month << 5 | (now.Year - 1970) << 9;
            var time = now.Second / 2 | now.Minute << 5 | now.Hour << 11;
            // A zero byte, the date word, the time word, the word 0, 1 and the detector count,
            // then three bytes per detector: its number and a big-endian count.
            var body = new List<byte> { 0, (byte)(date >> 8), (byte)date, (byte)(time >> 8), (byte)time, 0, 1, (byte)detectors.Length };
            foreach (var d in detectors)
            {
                body.AddRange(new[] { d.Detector, (byte)(d.Count >> 8), (byte)d.Count });
            }
            return Frames.Frame(MessageType.DetectorCount, body.ToArray());
        }
    }
}
