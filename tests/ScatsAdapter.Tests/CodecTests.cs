/*
 * Checks how single messages are encoded and decoded, and how a byte stream is split into frames.
 * Request objects are filled in, and their GetRequestMessage output is compared byte for byte with
 * a frame. Response objects are fed a frame through MergeFrom, and their fields are read back.
 * Each frame is two big-endian length bytes counting the type byte and the body, then the type
 * byte, then the body; most frames here are built with Frames.Frame from the harness.
 * TcpMessageParserTests feed chunks to one parser per test and check which complete frames come
 * out, what is held between reads and what is dropped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tests
{
    /// <summary>
    /// Requests encode their frame and responses decode one, for messages the service sends
    /// or reads and for ones it does not.
    /// </summary>
    public class CodecTests
    {
        /// <summary>
        /// Protocol version given to every encode and decode here. The refusal test shows that
        /// under "6.4.0" the same valid action list request throws, so this value decides which
        /// messages pass.
        /// </summary>
        private const string Version = "6.9.3";

        [Fact]
        public void ActionListRequestEncodesSiteAndNumbers()
        {
            var request = new ActionListRequest { RequestType = ActionListRequestType.Site, SiteId = 12 };
            request.ActionListNumber.Add(5);

            // Length 6 counts type 9 and five body bytes: 1 for the Site request type, site 12 as
            // a big-endian word, then action list number 5 as a word.
            Assert.Equal(new byte[] { 0x00, 0x06, 9, 1, 0x00, 12, 0x00, 5 }, request.GetRequestMessage(Version));
        }

        [Fact]
        public void InvalidOrUnsupportedRequestIsRefused()
        {
            var noNumbers = new ActionListRequest { RequestType = ActionListRequestType.Site, SiteId = 12 };
            // With no action list number added, encoding throws instead of producing a frame
            // without numbers.
            Assert.Throws<ValidationException>(() => noNumbers.GetRequestMessage(Version));

            var request = new ActionListRequest { RequestType = ActionListRequestType.Site, SiteId = 12 };
            request.ActionListNumber.Add(5);
            // The same request that encodes under Version is refused under the older version
            // string.
            Assert.Throws<ValidationException>(() => request.GetRequestMessage("6.4.0"));
        }

        [Fact]
        public void ActionListResponseDecodesSiteStatusAndNumbers()
        {
            var response = new ActionListResponse();
            // info: request type Site (bit 0), status CommandErrorInActionList (5) in bits 4-6
            response.MergeFrom(new byte[] { 0x00, 0x08, 9, 0x51, 0x00, 12, 0x00, 5, 0x00, 7 }, Version);

            Assert.Equal(ActionListRequestType.Site, response.RequestType);
            Assert.Equal(ActionListResponseStatus.CommandErrorInActionList, response.Status);
            Assert.Equal((ushort)12, response.SiteId);
            // Length 8 leaves seven body bytes: the info byte, the site word 12, then two words
            // that become the number list 5 and 7.
            Assert.Equal(new ushort[] { 5, 7 }, response.ActionListNumber);
        }

        [Fact]
        public void ResponseOfAnotherTypeOrTruncatedIsRejected()
        {
            // Type byte 30 is not the action list type 9, so the frame is refused.
            Assert.Throws<ArgumentException>(() => new ActionListResponse().MergeFrom(new byte[] { 0x00, 0x02, 30, 0 }, Version));
            // The header promises eight bytes after the length, but only the type and the info
            // byte are present.
            Assert.Throws<ArgumentException>(() => new ActionListResponse().MergeFrom(new byte[] { 0x00, 0x08, 9, 0x51 }, Version));
        }

        [Fact]
        public void UnusedMessagesEncodeAndDecode()
        {
            // Length 6 holds type 10, a zero byte, the constructor's 0x0102 as a big-endian word,
            // then two 0xFF bytes.
            Assert.Equal(new byte[] { 0x00, 0x06, 10, 0, 0x01, 0x02, 0xFF, 0xFF }, new CancelGreenWindowRequest(0x0102).GetRequestMessage(Version));

            var disconnect = new ClientDisconnectResponse();
            // The body 0, 42 is read as the big-endian word 42.
            disconnect.MergeFrom(new byte[] { 0x00, 0x03, 150, 0, 42 }, Version);
            Assert.Equal((ushort)42, disconnect.ClientId);
        }

        /// <summary>
        /// A record with a short remark, then one with its id only: the second starts where the first's length ends.
        /// </summary>
        [Fact]
        public void AlarmRecordsFollowTheirLengths()
        {
            // The shift puts the year offset 56 in the top seven bits of the first byte, the same
            // position as bit 9 of the date word built by the Counts helper in PollingTests.
            byte[] date = { (2026 - 1970) << 1, 0x21, 0, 0 };
            // The first record is id 1 as a four-byte word, the date, four zero bytes, the date
            // again, then five bytes ending in the remark character R and a zero.
            var first = new byte[] { 0, 0, 0, 1 }.Concat(date).Concat(new byte[4]).Concat(date).Concat(new byte[] { 1, 5, 2, (byte)'R', 0 }).ToArray();
            var response = new AlarmResponse();
            // The body is a zero byte, then each record after its one-byte length. The first
            // length is 4+4+4+4+5 = 21, and the parser must jump by it to reach the second record,
            // which has length 4 and holds only id 9.
            response.MergeFrom(Frames.Frame(MessageType.Alarm, new byte[] { 0, (byte)first.Length }.Concat(first).Concat(new byte[] { 4, 0, 0, 0, 9 }).ToArray()), Version);

            Assert.Equal(new uint[] { 1, 9 }, response.Alarms.Select(a => a.AlarmId));
            Assert.Equal("R", response.Alarms[0].Remarks);
        }

        /// <summary>
        /// The extended-data flag is the timestamp word's top bit.
        /// </summary>
        [Fact]
        public void AnttsTagsCarryExtendedDataFlaggedInTheTimestamp()
        {
            var extended = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            var response = new AnttsResponse();
            // Site 0x0102 follows as a word and tag 5 as a four-byte word; the eight bytes after
            // the tag are returned unchanged as the extended data.
            response.MergeFrom(Frames.Frame(MessageType.Antts, new byte[] { 0, 0x85, 10, 0x01, 0x02, 0, 0, 0, 5 }.Concat(extended).ToArray()), Version);

            var tag = response.Tags.Single();
            Assert.Equal(((ushort)0x0102, 5u), (tag.SiteId, tag.TagId));
            Assert.Equal(extended, tag.ExtendingTagData);
        }

        /// <summary>
        /// Last-message flag in bit 1 of a request; a status byte with the region-timeout bit carries one byte more.
        /// </summary>
        [Fact]
        public void IncidentPlanFlagsAndStatusBytes()
        {
            var request = new IncidentPlanRequest { UserId = 1, Session = 3, IsLastMessage = true, ActionType = IncidentPlanActionType.DISCONNECT };
            // Length 3 holds only type 17, session 3 and a flags byte where IsLastMessage sets
            // 0b10. DISCONNECT adds no bit, and UserId 1 is not in the frame.
            Assert.Equal(new byte[] { 0x00, 0x03, 17, 3, 0b10 }, request.GetRequestMessage(Version));

            var response = new IncidentPlanResponse();
            // After plan id 77 come the status 0b11, the extra byte 1 that the region-timeout bit
            // brings, and the duration word 0, 60.
            response.MergeFrom(Frames.Frame(MessageType.IncidentPlan, 3, (byte)IncidentPlanResponseType.RequestData << 3, 0, 0, 0, 77, 0b11, 1, 0, 60), Version);
            var plan = response.IncidentPlanList.Single();
            Assert.Equal((77u, true, true, (ushort)60), (plan.IncidentPlanId, plan.Status.IncidentOn, plan.Status.RegionTimeout, plan.Duration));
        }

        [Fact]
        public void MarriageDivorceLockWithoutSelectionIsRefusedByValidation()
        {
            var request = new LocksAndTrimsRequest { UserId = 1, SiteId = 12 };
            // Setting the duration alone leaves the selection unset, and validation names it in
            // the exception message.
            request.SetParameters(new[] { Tuple.Create(CommandParameter.LocksAndTrimsType.MARRIAGE_DIVORCE_LOCK_DURATION, (object)10) });

            Assert.Contains("MarriageDivorceSelection not set", Assert.Throws<ValidationException>(() => request.GetRequestMessage(Version)).Message);
        }

        [Fact]
        public void RoutePreEmptionStatusTakesTwoBits()
        {
            var response = new RoutePreEmptionResponse();
            // The expected status 2 only comes out when both status bits are read; the route
            // number is the final word, 5.
            response.MergeFrom(Frames.Frame(MessageType.RoutePreEmption, 1, 2, 0, 0x02, 0, 0, 0, 0, 5), Version);

            Assert.Equal(2, (int)response.ResponseStatus);
            Assert.Equal((ushort)5, response.RouteNumber);
        }

        /// <summary>
        /// A feeder record that ends with a single byte of a point.
        /// </summary>
        [Fact]
        public void DetectorFeederRecordEndingInAPartPointEnds()
        {
            var response = new SiteGraphicsResponse();
            var frame = Frames.Frame(MessageType.SiteGraphics, 0, 0, 12, (byte)':', 64, 0, 0, 1, 0, 0, 0, 0, 0, 32);

            // MergeFrom runs on a pool thread behind a five-second wait, so a parse that loops on
            // the partial point fails the test instead of hanging the run.
            Assert.True(Task.Run(() => response.MergeFrom(frame, Version)).Wait(5000), "parsing did not end");
            // The record is stored under its type key and keeps the controller position 1 read
            // before the partial point.
            Assert.Equal(1, ((SiteGraphicsDetectorFeederRecord)response.Data[SiteGraphicsRecordType.DetectorFeeder]).ControllerPosition);
        }

        [Fact]
        public void SpecialFacilitiesKeepZPlusAndZMinusApart()
        {
            var response = new SiteStatusDataResponse(new Config.ScatsAdapterConfig());
            // Only bit 0b1000 is set in the facilities byte; it must reach Zminus and leave Zplus
            // at 0.
            response.MergeFrom(Frames.Frame(MessageType.SiteStatus, 0, 0, 0, 12, 0x02, 0, 0b1000, 0), Version);

            var facilities = response.SiteStatusDataList.Single().SpecialFacilities;
            Assert.Equal((0, 1), (facilities.Zplus, facilities.Zminus));
        }

        /// <summary>
        /// Date/time words decode what was encoded (seconds past 31 among them); a zero octet inside an IP address stays.
        /// </summary>
        [Fact]
        public void DateTimeAndIpAddressWordsRoundTrip()
        {
            var time = new DateTime(2026, 12, 14, 15, 47, 58, DateTimeKind.Utc);
            // DataTimeToDoubleWord encodes and DoubleWordToDataTime reads back from offset 0; 58
            // seconds must survive the round trip.
            Assert.Equal(time, ScatsUtils.DataTimeToDoubleWord(time).DoubleWordToDataTime(0, out _));
            // The four octets are printed in order, and the 0 must neither be skipped nor merged.
            Assert.Equal("10.0.1.5", ScatsUtils.DoubleWordBytesToIpAddress(new byte[] { 10, 0, 1, 5 }, 0, out _));
        }
    }

    /// <summary>
    /// The framing rules the receive path rests on.
    /// </summary>
    public class TcpMessageParserTests
    {
        /// <summary>
        /// Wraps the whole array as one received chunk starting at offset 0.
        /// </summary>
        private static MessageReceivedEventArgs Read(params byte[] bytes) => new MessageReceivedEventArgs(bytes, 0, bytes.Length);

        [Fact]
        public void FrameSplitOverTwoReadsIsJoined()
        {
            var parser = new TcpMessageParser();

            // Length 3 needs three bytes after the length field and only two arrived, so the
            // parser holds them and returns nothing.
            Assert.Empty(parser.Parse(Read(0x00, 0x03, 255, 3)));
            // Byte 1 completes the held frame, and the three bytes after it form a second whole
            // frame, returned in the same call.
            var frames = parser.Parse(Read(1, 0x00, 0x01, 0));

            Assert.Equal(2, frames.Count);
            Assert.Equal(new byte[] { 0x00, 0x03, 255, 3, 1 }, frames[0]);
            Assert.Equal(new byte[] { 0x00, 0x01, 0 }, frames[1]);

            // The trailing 0x00 is the first length byte of the next frame. The completed frame
            // comes out now, and that byte is held.
            Assert.Single(parser.Parse(Read(0x00, 0x01, 0, 0x00)));
            // The held 0x00 joins 0x01 and 0 into the frame 0, 1, 0, so a length split across two
            // reads is rebuilt.
            Assert.Equal(new byte[] { 0x00, 0x01, 0 }, parser.Parse(Read(0x01, 0)).Single());
        }

        [Fact]
        public void BadLengthOrUnknownTypeDropsTheRest()
        {
            var parser = new TcpMessageParser();

            // Length 0 is rejected, and the valid frame behind it in the same read is dropped as
            // well.
            Assert.Empty(parser.Parse(Read(0x00, 0x00, 3, 0x00, 0x01, 0)));
            // Length 0x0600 is dropped too rather than waited for. If it were held, the next read
            // would be added to it and would return nothing.
            Assert.Empty(parser.Parse(Read(0x06, 0x00, 3, 0x00, 0x01, 0)));
            // The first frame comes out. Type 77 is unknown, so that frame and the valid one after
            // it are dropped.
            var frames = parser.Parse(Read(0x00, 0x01, 0, 0x00, 0x01, 77, 0x00, 0x01, 0));
            Assert.Equal(new byte[] { 0x00, 0x01, 0 }, frames.Single());
        }

        [Fact]
        public void ResetDropsAHeldPartialFrame()
        {
            var parser = new TcpMessageParser();
            parser.Parse(Read(0x00, 0x03, 255, 3));
            // ResetBuffer discards the three held bytes, so the next read is parsed from the start
            // of a frame.
            parser.ResetBuffer();

            Assert.Equal(new byte[] { 0x00, 0x01, 0 }, parser.Parse(Read(0x00, 0x01, 0)).Single());
        }
    }
}
