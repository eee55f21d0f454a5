/*
 * Decodes an error reply from two fixed bytes: offset 3 holds the rejected request's message type
 * and offset 4 the error code, both cast straight from the byte.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class ErrorResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.Error;
        public ErrorCode ErrorCode { get; set; }
        public MessageType InvalidRequestMessageType { get; set; }

        protected override void Parse(byte[] response)
        {
            InvalidRequestMessageType = (MessageType)response[3];
            ErrorCode = (ErrorCode)response[4];
        }
    }
}
