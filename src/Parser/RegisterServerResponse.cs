/*
 * Parses the registration reply as four message type values, read in order starting at index 3.
 * This mirrors the four values the request sends.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class RegisterServerResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.RegisterServer;
        public ushort NewMessageType1 { get; set; }
        public ushort NewMessageType2 { get; set; }
        public ushort NewMessageType3 { get; set; }
        public ushort NewMessageType4 { get; set; }

        protected override void Parse(byte[] response)
        {
            // Zero-based index 3 is the fourth byte, counted from one as in the comment.
            var currPosition = 3; //Extended Data starts at byte 4

            // Each call returns the next read position through the out argument, so the four reads
            // must stay in this order.
            NewMessageType1 = ScatsUtils.ByteToUshort(response, currPosition, out currPosition);
            NewMessageType2 = ScatsUtils.ByteToUshort(response, currPosition, out currPosition);
            NewMessageType3 = ScatsUtils.ByteToUshort(response, currPosition, out currPosition);
            NewMessageType4 = ScatsUtils.ByteToUshort(response, currPosition, out currPosition);
        }
    }
}
