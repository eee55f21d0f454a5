/*
 * Decodes a detector congestion reply into a list of detector congestion indexes for each site.
 * IsValidMessageResponse accepts only congestion messages whose sub-type at index 3 is
 * DetectorCongestion. No site count is sent, so Parse reads site records back to back until the
 * offset reaches the message data length. Each record is a site id word, a detector count byte,
 * then one byte per detector.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class DetectorCongestionIndexResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.Congestion;

        public List<ushort> UncongestedSites { get; set; }

        public List<SiteDetectorsCongestionIndex> DetectorsCongestion { get; set; }

        protected override void Parse(byte[] response)
        {
            const int offset = 4;
            var messageLength = ScatsUtils.GetMessageDataLength(response);
            var currentOffset = offset;
            ushort j;

            DetectorsCongestion = new List<SiteDetectorsCongestionIndex>();

            // If the data length is 4 or less, no records are read and the list stays empty.
            while (currentOffset < messageLength)
            {
                var siteDetectorsCongestionIndex = new SiteDetectorsCongestionIndex
                {
                    SiteId = ScatsUtils.WordBytesToUshort(response, currentOffset, out currentOffset)
                };

                var detectorCount = ScatsUtils.ByteToUshort(response, currentOffset, out currentOffset);
                for (j = 0; j < detectorCount; j++)
                {
                    var detectorsCongestionIndex = new DetectorCongestionIndex();
                    var congestionIndex = ScatsUtils.ByteToUshort(response, currentOffset, out currentOffset);

                    // Bits 0 to 2 hold the degree of saturation index and bits 3 to 5 the flow
                    // ratio index. For example, a byte of 0b_0010_1011 gives 3 and 5.
                    detectorsCongestionIndex.DegreeOfSaturationIndex = 
                        (DegreeOfSaturationIndex)ScatsUtils.BitsToUshort(congestionIndex, 0, 3);

                    detectorsCongestionIndex.FlowRatioIndex =
                        (FlowRatioIndex)ScatsUtils.BitsToUshort(congestionIndex, 3, 3);

                    siteDetectorsCongestionIndex.DetectorsCongestionIndex.Add(detectorsCongestionIndex);
                }

                DetectorsCongestion.Add(siteDetectorsCongestionIndex);
            }
        }

        protected override bool IsValidMessageResponse(byte[] response)
        {
            try
            {                
                return ScatsUtils.IsValidMessage(response, MessageType) && (CongestionMessageType)response[3] == CongestionMessageType.DetectorCongestion;
            }
            catch
            {
                return false;
            }
        }
    }
}
