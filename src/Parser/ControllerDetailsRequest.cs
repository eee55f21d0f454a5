/*
 * Builds the controller details request body: the sequence number as one byte, the site id as a
 * word, then a fixed 255 byte. ValidationError chains its checks with ??, so it returns the
 * message of the first failing check and skips the rest.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class ControllerDetailsRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.ControllerDetails;
        
        public ushort SequenceNumber { get; set; }

        public ushort SiteId { get; set; }

        protected override byte[] GetMessageBody()
        {
            // Only the low byte of SequenceNumber goes into the message.
            var result = new List<byte> { (byte)SequenceNumber };

            result.AddRange(ScatsUtils.UshortToWordBytes(SiteId));

            result.Add(255);

            return result.ToArray();
        }

        protected override string ValidationError()
        {
            return ScatsValidation.SequenceNumberValidation(SequenceNumber) ??
                   ScatsValidation.SiteIdValidation(SiteId, true);
        }
    }
}
