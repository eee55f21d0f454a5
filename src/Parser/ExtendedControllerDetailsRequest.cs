using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class ExtendedControllerDetailsRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.ExtendedControllerDetails;

        public ushort SequenceNumber { get; set; }

        public int SiteId { get; set; }

        protected override byte[] GetMessageBody()
        {
            var response = new List<byte>();

            response.Add((byte)SequenceNumber);
            response.AddRange(ScatsUtils.UshortToWordBytes((ushort)SiteId));

            return response.ToArray();
        }

        protected override string ValidationError()
        {
            return ScatsValidation.SequenceNumberValidation(SequenceNumber) ??
                   ScatsValidation.SiteIdValidation(SiteId, true);
        }
    }
}
