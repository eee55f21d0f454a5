/*
 * Builds an extended controller details request body: the sequence number as one byte followed by
 * the site id as a word.
 */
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
            var body = new List<byte>();

            body.Add((byte)SequenceNumber);
            body.AddRange(ScatsUtils.UshortToWordBytes((ushort)SiteId));

            return body.ToArray();
        }

        protected override string ValidationError()
        {
            // The first non-null message wins, so a bad sequence number is reported before any
            // site id problem; null means valid.
            return ScatsValidation.SequenceNumberValidation(SequenceNumber) ??
                   ScatsValidation.SiteIdValidation(SiteId, true);
        }
    }
}
