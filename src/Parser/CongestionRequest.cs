/*
 * Builds the body of a congestion request, which is a single sub-type byte selecting plain
 * congestion, with nothing for validation to reject.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class CongestionRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.Congestion;

        protected override byte[] GetMessageBody()
        {
            return new byte[] { (byte)CongestionMessageType.Congestion };
        }

        protected override string ValidationError()
        {
            return null;
        }
    }
}
