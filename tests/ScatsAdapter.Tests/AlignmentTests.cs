using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tests
{
    /// <summary>
    /// Asset alignment and cycle plans / action lists (the SQL Server parts cannot run here).
    /// </summary>
    public class AlignmentTests
    {
        private static readonly Dictionary<string, string> Alignment = new Dictionary<string, string>
        {
            ["ScatsAdapter:EnableAssetAlignment"] = "true",
        };

        private static Asset Site(int id) => new Asset
        {
            Id = id, Uid = "uid-" + id, ExternalId = "site-" + id, Code = id.ToString(), SystemUid = "scats", Type = AssetType.TrafficLightController,
        };

        /// <summary>
        /// Waits for the query-th DatabaseQuery frame from the adapter, up to 10 s, then answers it
        /// with a heading row (control byte 4) and the data rows. The last data row carries 0x40 in
        /// its control byte and the rest carry 0, so the number of rows sent decides where 0x40
        /// lands.
        /// </summary>
        private static void Answer(ScatsPeer peer, int query, string[] headings, params string[][] rows)
        {
            peer.WaitFor(MessageType.DatabaseQuery, query, 10000);
            peer.Send(Row(4, headings));
            for (var i = 0; i < rows.Length; i++)
            {
                peer.Send(Row(i == rows.Length - 1 ? 0x40 : 0, rows[i]));
            }
        }

        private static byte[] Row(int control, string[] fields) =>
            Frames.Frame(MessageType.DatabaseQuery, new byte[] { 0, 0, (byte)control }.Concat(Encoding.ASCII.GetBytes(string.Join("\v", fields))).ToArray());

        /// <summary>
        /// The shift binds tighter than the OR, so the word is 0x21 with the direction type in bits
        /// 8 and up. The group number and the word's two 6-bit halves are each offset by 63: number
        /// 1 gives 64, and a word of 0x21 gives 96 then 63.
        /// </summary>
        private static byte[] SignalGroup(int number, SignalGroupDirectionType type)
        {
            var word = 0x21 | (int)type << 8;
            return new[] { (byte)(63 + number), (byte)(63 + (word & 63)), (byte)(63 + (word >> 6)) };
        }

        /// <summary>
        /// Payload is a zero byte, then the site big-endian, then the records back to back. Sites()
        /// reads the site from the same place in the frames the adapter sends.
        /// </summary>
        private static byte[] Graphics(int site, params byte[][] records) =>
            Frames.Frame(MessageType.SiteGraphics, new byte[] { 0, (byte)(site >> 8), (byte)site }.Concat(records.SelectMany(r => r)).ToArray());

        /// <summary>
        /// Site number from frame bytes 4 and 5, big-endian, after the two length bytes, the type
        /// byte and one more byte: 0x01, 0x91 gives 401.
        /// </summary>
        private static List<int> Sites(ScatsPeer peer, MessageType type) => peer.Received(type).Select(f => f[4] << 8 | f[5]).ToList();

        /// <summary>
        /// Requests reach the probe with their content as JSON, so Items is read from a JToken. The
        /// Broker below gets the AssetCollection object itself.
        /// </summary>
        private static List<Asset> Assets(Request request) => ((JToken)request.Content)["Items"].ToObject<List<Asset>>();

        private static Request WaitForAdd(BrokerProbe probe, AssetType type) =>
            probe.WaitFor<Request>(r => r.Type == RequestType.add && Assets(r).Any(a => a.Type == type));

        /// <summary>
        /// File header of 15 bytes: sequence, request type, file type, 1, segment, data length in
        /// two bytes, total length in four bytes big-endian, four zero bytes. The data follows.
        /// Only the open reply sets a total length.
        /// </summary>
        private static byte[] FileReply(byte sequence, char type, byte segment, byte[] data, uint length = 0) =>
            Frames.Frame(MessageType.File, new byte[]
            {
                sequence, (byte)type, (byte)FileType.System, 1, segment, (byte)(data.Length >> 8), (byte)data.Length,
                (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length, 0, 0, 0, 0,
            }.Concat(data).ToArray());

        /// <summary>
        /// Site list → new site to the asset manager, known site and Ok-answered site → graphics requests → agents' add requests.
        /// </summary>
        [Fact]
        public void SiteListSendsNewSitesToTheAssetManagerAndGraphicsBecomeAssets()
        {
            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, new[] { Site(402) }, Alignment))
            {
                var probe = host.Probe("ToAssetManager");
                host.Start();
                Answer(peer, 1, new[] { "RegNo", "RegName" }, new[] { "1", "R1" });
                Answer(peer, 2, new[] { "intno", "ssno", "Descrip", "Type" }, new[] { "401", "3", "North", "8" }, new[] { "402", "3", "South", "8" });

                // 402 is already in the status map, so the only add request is for 401.
                var site = Assets(probe.WaitFor<Request>(r => r.Type == RequestType.add)).Single();
                Assert.Equal(("site-401", "401", AssetType.TrafficLightController), (site.ExternalId, site.Code, site.Type));
                Assert.Equal("3", site.GetParameter("SCATS_SUB_SYSTEM")?.ToString());
                // A site already in the status map gets graphics and extended controller details
                // asked for at once. A new one gets them only after the asset manager answers Ok.
                peer.WaitUntil(() => Sites(peer, MessageType.SiteGraphics).Contains(402) && Sites(peer, MessageType.ExtendedControllerDetails).Contains(402), "known site 402 not requested");
                Assert.DoesNotContain(401, Sites(peer, MessageType.SiteGraphics));

                // Ok with the added site as content, which is what lets 401 go on to the detail
                // requests.
                host.Publisher.Send(host.Queue, new Response { Status = ResponseStatusType.Ok, Content = site });
                peer.WaitUntil(() => Sites(peer, MessageType.SiteGraphics).Contains(401) && Sites(peer, MessageType.ExtendedControllerDetails).Contains(401), "site 401 not requested after Ok");

                peer.Send(Graphics(402,
                    new[] { (byte)'3' }.Concat(SignalGroup(1, SignalGroupDirectionType.Through)).ToArray(),
                    new byte[] { (byte)'4', (byte)'A', (byte)' ', 96 + 1, (byte)'%' },
                    new byte[] { (byte)'6', 63 + 5, 63 + 2, 95 + 1, 67 + 1 }));
                Assert.Equal("signalgroup-vehicle-402-1", Assets(WaitForAdd(probe, AssetType.SignalGroup)).Single().ExternalId);
                Assert.Equal("stage-402-1", Assets(WaitForAdd(probe, AssetType.Stage)).Single().ExternalId);
                // The detector record yields a detector and a detector-control asset in the same
                // add request.
                var detectors = Assets(WaitForAdd(probe, AssetType.TrafficDetector));
                Assert.Contains(detectors, a => a.Type == AssetType.TrafficDetector && a.ExternalId == "trafficdetector-402-5");
                Assert.Contains(detectors, a => a.Type == AssetType.TrafficDetectorControl && a.ExternalId == "402-2-1");
            }
        }

        /// <summary>
        /// Signal groups already in the status map are not sent again; graphics of a site missing from it send nothing.
        /// </summary>
        [Fact]
        public void KnownSignalGroupsAndUnknownSitesAreNotSent()
        {
            var known = new Asset
            {
                Uid = "sg-403-1", ExternalId = "signalgroup-vehicle-403-1", SystemUid = "scats", Type = AssetType.SignalGroup,
                Parameters = new List<AssetParameter> { new AssetParameter("ProgressId", 1) },
            };
            known.AddAssociatedAsset("TrafficLightController", "uid-403");
            // Deleted first so the wait below sees only lines written by this run.
            var log = Path.GetFullPath(ScatsAdapter.logPath + "ScatsSites.log");
            File.Delete(log);
            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, new[] { Site(403), known }))
            {
                var probe = host.Probe("ToAssetManager");
                host.Start();
                // Graphics are sent only once the adapter has sent its licence validation.
                peer.WaitFor(MessageType.LicenceValidation);
                var groups = new[] { (byte)'3' }.Concat(SignalGroup(1, SignalGroupDirectionType.Through))
                    .Concat(SignalGroup(2, SignalGroupDirectionType.Through)).Concat(SignalGroup(3, SignalGroupDirectionType.Pedestrian)).ToArray();

                // Site 404 is not in the status map. It goes first and is waited for in the sites
                // log, so the single request asserted at the end proves it sent nothing.
                peer.Send(Graphics(404, groups));
                peer.WaitUntil(() => File.Exists(log) && File.ReadAllLines(log).Any(l => l.StartsWith("404, 3, ")), "site 404 not processed");
                peer.Send(Graphics(403, groups));

                var sent = Assets(WaitForAdd(probe, AssetType.SignalGroup)).Select(a => a.ExternalId).ToList();
                // Vehicle group 1 is already known, so it is left out. The pedestrian group,
                // number 3 in the record, is expected as pedestrian 1.
                Assert.Equal(new[] { "signalgroup-vehicle-403-2", "signalgroup-pedestrian-403-1" }, sent);
                Assert.Single(probe.Received<Request>());
            }
        }

        /// <summary>
        /// Keeps what an agent sends; refuses the first add request when told to.
        /// </summary>
        private sealed class Broker : IMessageBroker
        {
            public readonly List<Request> Sent = new List<Request>();

            public bool RefuseAdd { get; set; }

            /// <summary>
            /// Empty accessors: the agent is only driven through Send here, never by incoming
            /// messages.
            /// </summary>
            public event EventHandler<MessageEventArgs> MessageReceived { add { } remove { } }

            public void Connect()
            {
            }

            public void Subscribe(IEnumerable<string> queues)
            {
            }

            public void Send(string topic, object message)
            {
                var request = (Request)message;
                if (request.Type == RequestType.add && this.RefuseAdd)
                {
                    // Cleared before throwing, so only the first add fails and later ones are
                    // kept.
                    this.RefuseAdd = false;
                    throw new InvalidOperationException("broker down");
                }
                this.Sent.Add(request);
            }
        }

        /// <summary>
        /// Group 9, gone from the graphics, is deleted for its own site only; group 2's refused add is sent with the next response.
        /// </summary>
        [Fact]
        public void AgentDeletesForItsOwnSiteOnlyAndAddsAgainWhatTheBrokerRefused()
        {
            Asset Group(int number) => new Asset
            {
                Uid = "sg-403-" + number, ExternalId = "signalgroup-vehicle-403-" + number, SystemUid = "scats", Type = AssetType.SignalGroup,
                Parameters = new List<AssetParameter> { new AssetParameter("ProgressId", number) },
            };
            // Group 9 is in the status map for 403 but absent from the graphics sent below, which
            // hold groups 1 and 2 only.
            var assets = new[] { Site(403), Group(1), Group(9) };
            assets[1].AddAssociatedAsset("TrafficLightController", "uid-403");
            assets[2].AddAssociatedAsset("TrafficLightController", "uid-403");
            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, assets, new Dictionary<string, string> { ["ScatsAdapter:DeleteAnagraphic"] = "true" }))
            {
                var broker = new Broker { RefuseAdd = true };
                var agent = new SignalGroupAgent(broker, host.Factory.Resolve<IStatusMap>(), host.Factory.Resolve<IScatsAdapterConfig>());
                void Send(int site)
                {
                    var response = new SiteGraphicsResponse();
                    response.MergeFrom(Graphics(site, new[] { (byte)'3' }.Concat(SignalGroup(1, SignalGroupDirectionType.Through)).Concat(SignalGroup(2, SignalGroupDirectionType.Through)).ToArray()), "6.9.3");
                    agent.Send(response);
                }
                // This broker keeps the AssetCollection object itself, not JSON, so Content is
                // cast directly.
                string Sent(int index) => $"{broker.Sent[index].Type} " + string.Join(",", ((AssetCollection)broker.Sent[index].Content).Items.Select(a => a.ExternalId));

                Send(403);
                // Site 404 is not in the status map. It must add nothing and must not delete 403's
                // group 9, hence the single request.
                Send(404);
                Assert.Equal("delete signalgroup-vehicle-403-9", Sent(0));
                Assert.Single(broker.Sent);
                Send(403);
                // Index 2: with one request kept so far, the second response for 403 sends another
                // request ahead of the re-sent add.
                Assert.Equal("add signalgroup-vehicle-403-2", Sent(2));
            }
        }

        /// <summary>
        /// _sys.lx downloaded whole; a failed Omnia database (a server that cannot be reached) is logged, its connection
        /// dropped, and the alignment goes on.
        /// </summary>
        [Fact]
        public void SysLxIsDownloadedAndAlignCommandRunsAgainAfterTheDatabaseFails()
        {
            var path = Path.GetFullPath(ScatsAdapter.logPath + "R7_sys.lx");
            File.Delete(path);
            var settings = new Dictionary<string, string>(Alignment)
            {
                ["ScatsAdapter:AlignActionLists"] = "true",
                ["Database:Connections:0:Server"] = "np:nothing",
            };
            using (var peer = new ScatsPeer())
            using (var host = new ServiceHost(peer, null, settings))
            {
                host.Probe();
                host.Start();
                Answer(peer, 1, new[] { "RegNo", "RegName" }, new[] { "7", "R7" });
                Answer(peer, 2, new[] { "intno", "ssno", "Descrip", "Type" }, new[] { "405", "1", "West", "8" });

                var content = "INT=405\r\nS#=1\r\nSS=1\r\nFCL=60,90\r\n";
                var open = peer.WaitFor(MessageType.File);
                // The file name starts after the 2 length bytes, the type byte and the 15-byte
                // file header: 2 + 1 + 15 = 18.
                Assert.Equal("R7_sys.lx", Encoding.ASCII.GetString(open, 18, open.Length - 18));
                // The open reply carries the total length, 32 bytes for this content.
                peer.Send(FileReply(0, 'O', 0, new byte[0], (uint)content.Length));
                // Byte 4 of the second File frame is the request type, after length, type and
                // sequence.
                Assert.Equal((byte)'R', peer.WaitFor(MessageType.File, 2)[4]);
                // The content goes in two segments: the first 8 bytes, then the remaining 24.
                peer.Send(FileReply(0, 'R', 0, Encoding.ASCII.GetBytes(content.Substring(0, 8))));
                peer.Send(FileReply(0, 'R', 0x81, Encoding.ASCII.GetBytes(content.Substring(8))));
                // The third File frame asks with sequence 1, which the next reply echoes.
                Assert.Equal(1, peer.WaitFor(MessageType.File, 3)[3]);
                peer.Send(FileReply(1, 'R', 0x80, new byte[0]));
                Assert.Equal((byte)'C', peer.WaitFor(MessageType.File, 4)[4]);
                Assert.Equal(content, File.ReadAllText(path));

                peer.WaitFor(MessageType.DatabaseQuery, 3, 10000);
                // Read by reflection: after the failure the adapter holds no Omnia connection.
                Assert.Null(typeof(ScatsAdapter).GetField("dbOmnia", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Adapter));

                Answer(peer, 3, new[] { "Region", "ActionKey", "Commands" }, new[] { "R7", "1:", "Morning" }, new[] { "R7", "1:1", "I=405!CL=90!A=50!B=0" });
                // AlignCommand is re-sent every 500 ms until a fourth DatabaseQuery shows the
                // alignment ran again, failing after 10 s.
                var end = DateTime.Now.AddSeconds(10);
                while (peer.Received(MessageType.DatabaseQuery).Count < 4)
                {
                    Assert.True(DateTime.Now < end, "alignment did not run again");
                    host.Publisher.Send(host.Queue, new CommandCollection
                    {
                        Items = new List<Command> { new Command { AssociatedSystem = "scats", Type = CommandType.AlignCommand } },
                    });
                    Thread.Sleep(500);
                }
            }
        }
    }
}
