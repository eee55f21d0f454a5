/*
 * Requests region details. The body is empty, and since there are no fields to check, validation
 * always returns null.
 */
using System.Linq;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class RegionDetailsRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.RegionDetails;

        protected override byte[] GetMessageBody()
        {
            // An empty array still satisfies the base class's byte[] contract. Only the message
            // type identifies the request.
            return Enumerable.Empty<byte>().ToArray();
        }

        protected override string ValidationError()
        {
            return null;
        }
    }
}
