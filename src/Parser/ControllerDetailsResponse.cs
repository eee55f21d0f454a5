/*
 * Decodes a controller details reply: a sequence number byte, a site id word and a status byte.
 * Only when the status is Success does a 16-bit word follow, packing the controller's protocol
 * version, type and traffic version.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class ControllerDetailsResponse: ScatsResponse
    {        
        public override MessageType MessageType => MessageType.ControllerDetails;

        public ushort SequenceNumber { get; set; }

        public ushort SiteId { get; set; }

        public ControllerStatus Status { get; set; }

        public ControllerDetails ControllerDetails { get; set; }

        protected override void Parse(byte[] response)
        {
            var offset = 3;

            SequenceNumber = ScatsUtils.ByteToUshort(response, offset, out offset);
            SiteId = ScatsUtils.WordBytesToUshort(response, offset, out offset);
            Status = (ControllerStatus)ScatsUtils.ByteToUshort(response, offset, out offset);
            
            // On any other status the details word is not read, and ControllerDetails keeps its
            // previous value, which is null on a fresh instance.
            if (Status == ControllerStatus.Success)
            {
                var detailsWord = ScatsUtils.WordBytesToUshort(response, offset, out offset);
                // An existing ControllerDetails object is updated in place rather than replaced.
                if (ControllerDetails == null)
                {
                    ControllerDetails = new ControllerDetails();
                }
                // The word splits into fields of 3, 5 and 8 bits starting at bits 0, 3 and 8,
                // which together cover all 16 bits.
                ControllerDetails.ProtocolVersion = ScatsUtils.BitsToUshort(detailsWord, 0, 3);
                ControllerDetails.ControllerType = (ControllerType)ScatsUtils.BitsToUshort(detailsWord, 3, 5);
                ControllerDetails.TraffVersion = ScatsUtils.BitsToUshort(detailsWord, 8, 8);
            }
        }
    }
}
