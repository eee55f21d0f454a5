using System;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tests
{
    /// <summary>
    /// J15: requests encode their frame and responses decode one, for messages the service sends
    /// or reads and for ones it does not.
    /// </summary>
    public class CodecTests
    {
        private const string Version = "6.9.3";

        [Fact]
        public void ActionListRequestEncodesSiteAndNumbers()
        {
            var request = new ActionListRequest { RequestType = ActionListRequestType.Site, SiteId = 12 };
            request.ActionListNumber.Add(5);

            Assert.Equal(new byte[] { 0x00, 0x06, 9, 1, 0x00, 12, 0x00, 5 }, request.GetRequestMessage(Version));
        }

        [Fact]
        public void InvalidOrUnsupportedRequestIsRefused()
        {
            var noNumbers = new ActionListRequest { RequestType = ActionListRequestType.Site, SiteId = 12 };
            Assert.Throws<ValidationException>(() => noNumbers.GetRequestMessage(Version));

            var request = new ActionListRequest { RequestType = ActionListRequestType.Site, SiteId = 12 };
            request.ActionListNumber.Add(5);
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
            Assert.Equal(new ushort[] { 5, 7 }, response.ActionListNumber);
        }

        [Fact]
        public void ResponseOfAnotherTypeOrTruncatedIsRejected()
        {
            Assert.Throws<ArgumentException>(() => new ActionListResponse().MergeFrom(new byte[] { 0x00, 0x02, 30, 0 }, Version));
            Assert.Throws<ArgumentException>(() => new ActionListResponse().MergeFrom(new byte[] { 0x00, 0x08, 9, 0x51 }, Version));
        }

        [Fact]
        public void UnusedMessagesEncodeAndDecode()
        {
            Assert.Equal(new byte[] { 0x00, 0x06, 10, 0, 0x01, 0x02, 0xFF, 0xFF }, new CancelGreenWindowRequest(0x0102).GetRequestMessage(Version));

            var disconnect = new ClientDisconnectResponse();
            disconnect.MergeFrom(new byte[] { 0x00, 0x03, 150, 0, 42 }, Version);
            Assert.Equal((ushort)42, disconnect.ClientId);
        }
    }

    /// <summary>
    /// The framing rules the receive path rests on.
    /// </summary>
    public class TcpMessageParserTests
    {
        private static MessageReceivedEventArgs Read(params byte[] bytes) => new MessageReceivedEventArgs(bytes, 0, bytes.Length);

        [Fact]
        public void FrameSplitOverTwoReadsIsJoined()
        {
            var parser = new TcpMessageParser();

            Assert.Empty(parser.Parse(Read(0x00, 0x03, 255, 3)));
            var frames = parser.Parse(Read(1, 0x00, 0x01, 0));

            Assert.Equal(2, frames.Count);
            Assert.Equal(new byte[] { 0x00, 0x03, 255, 3, 1 }, frames[0]);
            Assert.Equal(new byte[] { 0x00, 0x01, 0 }, frames[1]);
        }

        [Fact]
        public void BadLengthOrUnknownTypeDropsTheRest()
        {
            var parser = new TcpMessageParser();

            Assert.Empty(parser.Parse(Read(0x00, 0x00, 3, 0x00, 0x01, 0)));
            Assert.Empty(parser.Parse(Read(0x06, 0x00, 3, 0x00, 0x01, 0)));
            var frames = parser.Parse(Read(0x00, 0x01, 0, 0x00, 0x01, 77, 0x00, 0x01, 0));
            Assert.Equal(new byte[] { 0x00, 0x01, 0 }, frames.Single());
        }

        [Fact]
        public void ResetDropsAHeldPartialFrame()
        {
            var parser = new TcpMessageParser();
            parser.Parse(Read(0x00, 0x03, 255, 3));
            parser.ResetBuffer();

            Assert.Equal(new byte[] { 0x00, 0x01, 0 }, parser.Parse(Read(0x00, 0x01, 0)).Single());
        }
    }
}
