/*
 * Builds a detector count request whose body is one byte, the request type passed to the
 * constructor. RequestType has no setter, so the type cannot change afterwards.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class DetectorCountRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.DetectorCount;

        public DetectorCountRequestType RequestType { get; }

        public DetectorCountRequest(DetectorCountRequestType requestType)
        {
            RequestType = requestType;
        }

        protected override byte[] GetMessageBody()
        {
            return new byte[] { (byte)RequestType };
        }

        protected override string ValidationError()
        {
            return null;            
        }
    }
}
