/*
 * Tests that feed hand-built SCATS site status and subsystem frames to a ServiceHost and check
 * what the adapter publishes. The published output includes diagnostics and alarm collections read
 * through a probe, signal feedback measurements, and the JSON posts sent to a local HTTP listener
 * standing in for the Omnia server. Small helpers build big-endian words and double words, then
 * site sections and status frames. The tests send frames one at a time and wait for each expected
 * output before sending the next, because the assertions count collections in the order they
 * arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tests
{
    /// <summary>
    /// Site status → diagnostics and alarms (broker and Omnia), signal feedback, subsystem plan.
    /// </summary>
    public class SiteStatusTests
    {
        /// <summary>
        /// Code is the last dash-separated part of the external id, so "signalgroup-vehicle-203-1"
        /// gives "1".
        /// </summary>
        private static Asset Asset(AssetType type, string externalId, string uid, params AssetParameter[] parameters) =>
            new Asset { Id = 7, Type = type, ExternalId = externalId, Uid = uid, Code = externalId.Split('-').Last(), SystemUid = "scats", Parameters = parameters.ToList() };

        private static Asset Controller(int site, params AssetParameter[] parameters) =>
            Asset(AssetType.TrafficLightController, "site-" + site, "uid-" + site, parameters);

        /// <summary>
        /// The value is big-endian, high byte first, so Word(1800) gives {0x07, 0x08} and
        /// Word(0x4900) gives {0x49, 0x00}.
        /// </summary>
        private static byte[] Word(int value) => new[] { (byte)(value >> 8), (byte)value };

        /// <summary>
        /// DWord(0x401) is Word(0) followed by Word(0x401), giving {0, 0, 0x04, 0x01}.
        /// </summary>
        private static byte[] DWord(uint value) => Word((int)(value >> 16)).Concat(Word((int)value)).ToArray();

        /// <summary>
        /// A status frame carries a 16-bit timestamp followed by each site's bytes, placed one
        /// after another.
        /// </summary>
        private static byte[] Status(int timestamp, params byte[][] sites) =>
            Frames.Frame(MessageType.SiteStatus, Word(timestamp).Concat(sites.SelectMany(s => s)).ToArray());

        /// <summary>
        /// Each site section starts with its site number as a word, then one flags byte, then the
        /// caller's section bytes.
        /// </summary>
        private static byte[] Site(int site, byte flags, params byte[] sections) => Word(site).Concat(new[] { flags }).Concat(sections).ToArray();

        /// <summary>Site 201: on, flexilink, alarm word (+ detector word with DA), split 5 / offset 2; site 202: flashing, isolated.</summary>
        private static byte[] TwoSites(uint alarms) => Status(1800,
            Site(201, 0x03, Word(0x4900).Concat(DWord(alarms)).Concat((alarms & 0x400) != 0 ? DWord(1) : new byte[0]).Concat(new byte[] { 0x45, 0, 0 }).ToArray()),
            Site(202, 0x01, Word(0x1100).Concat(DWord(0)).ToArray()));

        /// <summary>
        /// Single throws when the key is missing or appears twice, so the helper also checks that
        /// the parameter is unique.
        /// </summary>
        private static string P(DiagnosticStatus d, string key) => d.Parameters.Single(p => p.Key == key).Value.ToString();

        /// <summary>PF+DA on, still on (no second raise), PF off (PF ended).</summary>
        [Fact]
        public void SiteStatusGivesDiagnosticsAndRaisesAndEndsAlarmsOnTheBroker()
        {
            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, new[] { Controller(201), Controller(202) }))
            {
                var probe = host.Probe("DiagnosticStatus", "Alarm");
                host.Start();
                peer.WaitFor(MessageType.DateTime);

                // Alarm word 0x401 raises PF and DA on site 201. Going by the assertions below,
                // bit 0x1 maps to PF and bit 0x400 to DA.
                peer.Send(TwoSites(0x401));
                var diagnostics = probe.WaitFor<DiagnosticStatusCollection>();
                var site201 = diagnostics.Items.Single(d => d.AssociatedAsset == "uid-201");
                var site202 = diagnostics.Items.Single(d => d.AssociatedAsset == "uid-202");
                Assert.Equal(new[] { "1", "2", "2", "5", "False" }, new[] { P(site201, "1"), P(site201, "2"), P(site201, "4"), P(site201, "SPLIT_PLAN_NUMBER"), P(site201, "DWELL") });
                Assert.Equal(new[] { "4", "3" }, new[] { P(site202, "1"), P(site202, "2") });
                var raised = probe.WaitFor<AlarmCollection>();
                Assert.Equal(new[] { "PF", "DA" }, raised.Items.Select(a => a.Code));
                Assert.All(raised.Items, a => Assert.True(a.AssociatedAsset == "uid-201" && a.EndTime == null));

                // An identical packet gives a second diagnostics collection but no new alarm
                // collection.
                peer.Send(TwoSites(0x401));
                peer.WaitUntil(() => probe.Received<DiagnosticStatusCollection>().Count == 2, "second diagnostics expected");
                // Clearing bit 0x1 leaves 0x400 set, so only PF ends. Over the whole test that
                // makes 2 alarm collections and 3 diagnostics collections.
                peer.Send(TwoSites(0x400));
                var ended = probe.WaitFor<AlarmCollection>(c => c.Items.Any(a => a.EndTime != null)).Items.Single();
                Assert.Equal("PF", ended.Code);
                Assert.Equal(2, probe.Received<AlarmCollection>().Count);
                Assert.Equal(3, probe.Received<DiagnosticStatusCollection>().Count);
            }
        }

        /// <summary>PF on, still on (no second raise), off (ended, not sent), on again (raised again).</summary>
        [Fact]
        public void OmniaServerGetsOnePostPerControllerWithItsNewAlarms()
        {
            // Binding to port 0 lets the system pick a free port. The listener is then stopped so
            // the HttpListener can take the same port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            var posts = new List<(string Url, JObject Body)>();
            // The background thread records each request's method, path and query, together with
            // its parsed JSON body. The list is guarded by a lock because the test thread reads it
            // at the same time.
            new Thread(() =>
            {
                while (http.IsListening)
                {
                    try
                    {
                        var context = http.GetContext();
                        var body = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                        lock (posts)
                        {
                            posts.Add((context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery, body));
                        }
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();

            var settings = new Dictionary<string, string>
            {
                ["ScatsAdapter:SendToOmniaServer"] = "true",
                ["OmniaRestConfig:BaseAddress"] = $"http://127.0.0.1:{port}/",
                ["ScatsAdapter:ControllerAlarmsApi"] = "api/test/diagnostic",
                ["ScatsAdapter:ControllerAlarmsApiToken"] = "t-1",
            };
            using (http)
            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, new[] { Controller(201), Controller(202) }, settings))
            {
                host.Start();
                peer.WaitFor(MessageType.DateTime);

                // The alarm words are 1, 1, 0, 1. PF is posted on the first packet, not repeated
                // on the second, absent after it clears, and posted again when it returns.
                var words = new uint[] { 1, 1, 0, 1 };
                var alarms = new[] { "PF", "", "", "PF" };
                for (int i = 0; i < words.Length; i++)
                {
                    peer.Send(TwoSites(words[i]));
                    // Each packet produces one post per controller, two in total, so packet i
                    // (0-based) is done when the count reaches 2 × (i + 1). The post for 201 must
                    // come before the one for 202.
                    peer.WaitUntil(() => { lock (posts) { return posts.Count == 2 * (i + 1); } }, $"posts for packet {i + 1} expected");
                    var site201 = posts[2 * i].Body;
                    Assert.Equal("POST /api/test/diagnostic?token=t-1&guid=uid-201", posts[2 * i].Url);
                    Assert.Equal("POST /api/test/diagnostic?token=t-1&guid=uid-202", posts[2 * i + 1].Url);
                    Assert.Equal(alarms[i], string.Join(",", site201["Alarms"].Select(a => (string)a["Code"])));
                    Assert.Empty(posts[2 * i + 1].Body["Alarms"]);
                    var status = site201["StatusParameters"].ToDictionary(p => (string)p["Key"], p => (string)p["Value"]);
                    Assert.Equal(new[] { "ON", "LINKED", "2", "5" }, new[] { status["STATUS"], status["OPERATING_MODE"], status["OFFSET_PLAN_NUMBER"], status["SPLIT_PLAN_NUMBER"] });
                    Assert.Equal("FLASH", (string)posts[2 * i + 1].Body["StatusParameters"].First(p => (string)p["Key"] == "STATUS")["Value"]);
                }
                http.Stop();
            }
        }

        [Fact]
        public void AlarmParameterWithoutValueGoesToOmniaWithoutValue()
        {
            // A parameter with a null value is enough to check that serialization keeps the null.
            var alarm = new Alarm { Code = "PF", AssociatedAsset = "uid-201", Parameters = { new Parameter("DETECTOR", null) } };
            object status = new Omnia.DiagnosticStatusParser().Parse(new DiagnosticStatus { AssociatedAsset = "uid-201" }, new AlarmCollection { Items = { alarm } });

            var parameter = JObject.FromObject(status)["Alarms"].Single()["AlarmParameters"].Single();
            // The value must reach the JSON as a null token rather than an empty string or a
            // missing property.
            Assert.Equal(("DETECTOR", JTokenType.Null), ((string)parameter["Key"], parameter["Value"].Type));
        }

        /// <summary>Phase B with elapsed time, green mask, nominal 90 s / required 80 s; packet at 1790 s after 1800 s is stale.</summary>
        [Fact]
        public void SiteStatusGivesSignalFeedbackAfterTheFirstDateTimeAndDropsStalePackets()
        {
            var assets = new[]
            {
                Controller(203),
                Asset(AssetType.SignalGroup, "signalgroup-vehicle-203-1", "v1"),
                Asset(AssetType.SignalGroup, "signalgroup-vehicle-203-2", "v2"),
                Asset(AssetType.SignalGroup, "signalgroup-pedestrian-203-1", "p1"),
            };
            // The green mask maps bit 0 to v1, bit 1 to v2 and bit 2 to p1, so 0x5 gives 1, 0, 1
            // and 0x2 gives 0, 1, 0. The last bytes hold Word(90) and Word(80) for the cycle
            // lengths.
            byte[] Packet(int timestamp, int elapsed, uint green) => Status(timestamp,
                Site(203, 0x34, Word(0x4400 | elapsed).Concat(new byte[4]).Concat(DWord(green)).Concat(new byte[] { 0, 3, 0, 0, 90, 0, 80 }).ToArray()));
            double Value(MeasurementCollection c, string asset, SampleType type) =>
                c.Items.Single(m => m.AssociatedAsset == asset).Samples.Single(s => s.Type.Type == type).Value;

            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, assets))
            {
                var probe = host.Probe("SignalFeedback");
                host.Start();
                peer.WaitFor(MessageType.DateTime);
                // This packet arrives before any date/time reply, so it gives no feedback. The
                // first collection therefore comes from the packet sent after the date/time.
                peer.Send(Packet(1800, 1, 0x5));
                peer.Send(Frames.DateTime(System.DateTime.Now));
                peer.Send(Packet(1800, 1, 0x5));

                var first = probe.WaitFor<MeasurementCollection>();
                Assert.Equal(new[] { 1.0, 0, 1 }, new[] { "v1", "v2", "p1" }.Select(a => Value(first, a, SampleType.SignalGroupColor)));
                Assert.Equal(new[] { 2.0, 0, 90, 80 }, new[] { SampleType.CurrentPhase, SampleType.TimeInPhase, SampleType.NominalCycleLength, SampleType.RequiredCycleLength }
                    .Select(t => Value(first, "uid-203", t)));
                // The timestamp of 1800 s is 30 minutes, which matches the minute of every
                // measurement.
                Assert.All(first.Items, m => Assert.Equal(30, m.MeasurementTime.Minute));
                Assert.Equal(MeasurementType.TrafficSignalControllerState, first.Items.Single(m => m.AssociatedAsset == "uid-203").Type);

                // The packet at 1790 s is older than the 1800 s already seen, so it is dropped.
                // The second collection therefore carries the 0x2 mask from the packet after it.
                peer.Send(Packet(1790, 1, 0x2));
                peer.Send(Packet(1800, 5, 0x2));
                peer.WaitUntil(() => probe.Received<MeasurementCollection>().Count == 2, "second signal feedback expected");
                var last = probe.Received<MeasurementCollection>()[1];
                Assert.Equal(new[] { 0.0, 1, 0 }, new[] { "v1", "v2", "p1" }.Select(a => Value(last, a, SampleType.SignalGroupColor)));
                // The second feedback carries signal group measurements only, with no controller
                // entry for uid-203.
                Assert.DoesNotContain(last.Items, m => m.AssociatedAsset == "uid-203");
            }
        }

        /// <summary>Subsystem 3 data with plan 7 (resent until the request tasks have loaded the subsystems).</summary>
        [Fact]
        public void SubsystemPlanReachesTheDiagnosticsOfTheSubsystemSites()
        {
            var assets = new[]
            {
                Controller(203, new AssetParameter("SCATS_SUB_SYSTEM", "3")),
                Controller(202, new AssetParameter("SCATS_SUB_SYSTEM", "4")),
            };
            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, assets))
            {
                var probe = host.Probe("DiagnosticStatus");
                host.Start();
                peer.WaitFor(MessageType.DateTime);

                // This frame carries subsystem 3 data with plan 7 and lists site 203.
                var subsystem = Frames.Frame(MessageType.SubsystemStatus, new byte[] { 2, 1, 0, 1, 3, 0, 203 }.Concat(new byte[9]).Concat(new byte[] { 0xE7 }).ToArray());
                DiagnosticStatusCollection diagnostics = null;
                // Diagnostics start as null, so the comparison is not true and the loop runs at
                // least once. The frame pair is resent up to 5 times until some diagnostic shows
                // plan 7. Each pass waits for the n-th collection.
                for (int n = 1; n <= 5 && diagnostics?.Items.Any(d => P(d, "SUBSYSTEM_PLAN") == "7") != true; n++)
                {
                    peer.Send(subsystem);
                    peer.Send(Status(1800, Site(203, 0), Site(202, 0)));
                    peer.WaitUntil(() => probe.Received<DiagnosticStatusCollection>().Count == n, "diagnostics expected");
                    diagnostics = probe.Received<DiagnosticStatusCollection>()[n - 1];
                }
                Assert.Equal("7", P(diagnostics.Items.Single(d => d.AssociatedAsset == "uid-203"), "SUBSYSTEM_PLAN"));
                // Site 202 belongs to subsystem 4, which received no data, so its subsystem plan
                // stays "0".
                Assert.Equal("0", P(diagnostics.Items.Single(d => d.AssociatedAsset == "uid-202"), "SUBSYSTEM_PLAN"));
            }
        }
    }
}
