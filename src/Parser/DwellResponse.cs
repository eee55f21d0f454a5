/*
 * Decodes a dwell reply: skipping the first three bytes, it reads a sequence number and then a
 * status code, each read handing the next offset back through index.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class DwellResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.Dwell;
        public ushort SequenceNumber { get; set; }
        public DwellresponseStatus Status { get; set; }

        protected override void Parse(byte[] response)
        {
            var index = 3;
            SequenceNumber = ScatsUtils.ByteToUshort(response, index, out index);
            Status = (DwellresponseStatus)ScatsUtils.ByteToUshort(response, index, out index);
        }
    }
}
