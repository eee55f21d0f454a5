/*
 * Builds a green window message that cancels one request: a zero byte, the request id as a word,
 * then the word 0xFFFF. Only a zero request id fails validation.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    using DataModel;
    using System.Collections.Generic;
    using Tools;

    public class CancelGreenWindowRequest : ScatsRequest
    {
        public CancelGreenWindowRequest(ushort requestId)
        {
            RequestId = requestId;
        }

        public override MessageType MessageType { get { return MessageType.GreenWindow; } }
        
        public ushort RequestId { get; set; }

        protected override byte[] GetMessageBody()
        {
            List<byte> body = new List<byte>()
            {
                (byte) 0
            };
            body.AddRange(RequestId.UshortToWordBytes());
            body.AddRange(((ushort)0xFFFF).UshortToWordBytes());
            return body.ToArray();
        }

        protected override string ValidationError()
        {
            // Zero is the one rejected id; any other ushort is accepted.
            return RequestId == 0 ? $"RequestId \"{RequestId}\" not valid" : null;
        }
    }
}
