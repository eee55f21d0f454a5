/*
 * Builds a request to read one location of controller memory: a sequence number byte, a site id
 * word, a page byte and an offset byte. ValidationError checks the sequence number, the site id, a
 * page of 0 to 15 and an offset of 0 to 255. It returns the message of the first check that fails.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class ControllerMemoryRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.ControllerDetails;

        public ushort SequenceNumber { get; set; }

        public ushort SiteId { get; set; }

        public ushort ControllerPage { get; set; }

        public ushort OffsetWithinPage { get; set; }
        
        protected override byte[] GetMessageBody()
        {
            var result = new List<byte> {(byte) SequenceNumber};

            result.AddRange(ScatsUtils.UshortToWordBytes(SiteId));

            // The ranges checked in ValidationError, 0 to 15 and 0 to 255, both fit in a byte, so
            // values that pass lose nothing in these casts.
            result.Add((byte)ControllerPage);

            result.Add((byte)OffsetWithinPage);

            return result.ToArray();
        }

        protected override string ValidationError()
        {
            return ScatsValidation.SequenceNumberValidation(SequenceNumber) ??
                   ScatsValidation.SiteIdValidation(SiteId, false) ??
                   ScatsValidation.RangeValuesValidation(ControllerPage, 0,
                                                               15,
                                                               "controller Page") ??
                   ScatsValidation.RangeValuesValidation(OffsetWithinPage, 0,
                                                         255,
                                                         "offset within page");
        }
    }
}
