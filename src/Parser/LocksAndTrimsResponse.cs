/*
 * Parses the reply to a locks-and-trims command. It reads the sequence number and then a status
 * code in order, starting at index 3; each ByteToUshort call returns the position where the next
 * read starts.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class LocksAndTrimsResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.LocksAndTrims;
        public ushort SequenceNumber { get; set; }
        public LocksAndTrimsResponseStatus Status { get; set; }

        protected override void Parse(byte[] response)
        {
            // Zero-based index 3 is the fourth byte, which matches the comment's counting from
            // one.
            var startPos = 3; //Extended Data starts at byte 4

            SequenceNumber = ScatsUtils.ByteToUshort(response, startPos, out startPos);
            // The enum cast does no range check, so an unknown status code keeps its raw numeric
            // value.
            Status = (LocksAndTrimsResponseStatus)ScatsUtils.ByteToUshort(response, startPos, out startPos);
        }
    }
}
