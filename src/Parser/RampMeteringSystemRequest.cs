/*
 * Builds a two-byte ramp metering request: the system-request subtype code, then the sequence
 * number truncated to one byte. Only the sequence number is validated.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class RampMeteringSystemRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.RampMetering;
        public ushort SequenceNumber { get; set; }

        protected override byte[] GetMessageBody()
        {
            // The subtype byte comes first. Responses are then told apart by the subcommand byte
            // at index 3.
            return new[] { (byte)RampMeteringRequestType.RampMeteringSystemRequest, (byte)SequenceNumber };
        }

        protected override string ValidationError()
        {
            return ScatsValidation.SequenceNumberValidation(SequenceNumber);
        }
    }
}
