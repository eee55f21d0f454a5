/*
 * Decodes a congestion reply into two lists: sites without congestion, and congested sites with
 * the numbers of their congested detectors. Parse first reads a count byte and that many site id
 * words. It then reads a second count byte and, for each congested site, a site id word followed
 * by a double-word detector bit mask. IsValidMessageResponse accepts only congestion messages
 * whose sub-type byte at index 3 is Congestion.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class CongestionResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.Congestion;
  
        public List<ushort> UncongestedSites { get; set; }

        public List<SiteCongestedDetectors> CongestedSites { get; set; }

        protected override void Parse(byte[] response)
        {
            var offset = 4;

            ushort i = 0;

            var uncongestedSitesCount = ScatsUtils.ByteToUshort(response, offset, out offset);            

            UncongestedSites = new List<ushort>();

            for (; i < uncongestedSitesCount; i++)
            {
                UncongestedSites.Add(ScatsUtils.WordBytesToUshort(response, offset, out offset));
            }
            
            // The same counter drives the second loop, so it has to be reset to zero here.
            i = 0;

            var congestedSiteCount = ScatsUtils.ByteToUshort(response, offset, out offset);
            
            CongestedSites = new List<SiteCongestedDetectors>();

            for (; i < congestedSiteCount; i++)
            {
                var site = new SiteCongestedDetectors { SiteId = ScatsUtils.WordBytesToUshort(response, offset, out offset) };
  
                var detectors = ScatsUtils.DoubleWordBytesToUint(response, offset, out offset);
                
                // Only bits 0 to 23 of the mask are read, and bit j becomes detector number j + 1.
                // For example, a mask with bits 0 and 2 set gives detectors 1 and 3.
                for (ushort j = 0; j <= 23; j++)
                {
                    if (ScatsUtils.BitToBool(detectors, j))
                    {
                        site.DetectorsCongested.Add((ushort)(j+1));
                    }
                }

                CongestedSites.Add(site);
            }
        }

        protected override bool IsValidMessageResponse(byte[] response)
        {
            try
            {                
                return ScatsUtils.IsValidMessage(response, MessageType) && (CongestionMessageType)response[3] == CongestionMessageType.Congestion;                
            }
            catch
            {
                return false;
            }
        }
    }
}
