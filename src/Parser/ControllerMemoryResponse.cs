/*
 * Decodes a controller memory reply. The byte after the site id is either a page number or an
 * error status, and OffsetWithinPage and Value are read only when it was a page.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class ControllerMemoryResponse: ScatsResponse
    {        
        public override MessageType MessageType => MessageType.ControllerDetails;

        public ushort SequenceNumber { get; set; }

        public ushort SiteId { get; set; }

        public ushort ControllerPage { get; set; }

        public ControllerStatus Status { get; set; }

        public ushort OffsetWithinPage { get; set; }

        public ushort Value { get; set; }

        protected override void Parse(byte[] response)
        {
            var offset = 3;

            SequenceNumber = ScatsUtils.ByteToUshort(response, offset, out offset);
            SiteId = ScatsUtils.WordBytesToUshort(response, offset, out offset);

            var pageOrStatus = ScatsUtils.ByteToUshort(response, offset, out offset);

            // Values 0 to 15 are page numbers and mean success. When the byte is a status instead,
            // ControllerPage is left unchanged.
            if (pageOrStatus <= 15)
            {
                ControllerPage = pageOrStatus;
                Status = ControllerStatus.Success;
            }
            else
            {
                // Values 16 to 143 are cast directly to a status, and anything from 144 up becomes
                // InvalidPageNumber. For example, 20 gives (ControllerStatus)20 and 200 gives
                // InvalidPageNumber.
                Status = pageOrStatus < 144 ? 
                    (ControllerStatus)pageOrStatus : ControllerStatus.InvalidPageNumber;
                 
            }

            if (Status == ControllerStatus.Success)
            {
                OffsetWithinPage = ScatsUtils.ByteToUshort(response, offset, out offset);
                Value = ScatsUtils.ByteToUshort(response, offset, out offset);
            }

        }
    }
}
