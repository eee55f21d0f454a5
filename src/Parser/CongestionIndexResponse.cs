/*
 * Decodes a congestion index reply into one SiteCongestion record per site. IsValidMessageResponse
 * accepts only congestion messages whose sub-type byte is CongestionIndex. Parse walks the buffer
 * with a running offset, and each ScatsUtils reader returns the next position through its out
 * parameter.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class CongestionIndexResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.Congestion;
  
        public List<ushort> UncongestedSites { get; set; }

        public List<SiteCongestion> SitesCongestion { get; set; }

        protected override void Parse(byte[] response)
        {
            // Index 3 holds the sub-type byte checked in IsValidMessageResponse, so the site data
            // starts at 4.
            var offset = 4;

            ushort i = 0;

            // One count byte comes before the records. A count of 2 means two pairs follow, each a
            // site id word and an index byte.
            var siteCount = ScatsUtils.ByteToUshort(response, offset, out offset);            

            SitesCongestion = new List<SiteCongestion>();

            for (; i < siteCount; i++)
            {
                var siteCongestion = new SiteCongestion
                {
                    SiteId = ScatsUtils.WordBytesToUshort(response, offset, out offset),
                    SiteCongestionIndex =
                        (DataModel.SiteCongestionIndex) ScatsUtils.ByteToUshort(response, offset, out offset)                                        
                };

                SitesCongestion.Add(siteCongestion);
            }
        }

        protected override bool IsValidMessageResponse(byte[] response)
        {
            // An exception, such as from reading index 3 of a buffer that is too short, yields
            // false instead of propagating.
            try
            {                
                return ScatsUtils.IsValidMessage(response, MessageType) && (CongestionMessageType)response[3] == CongestionMessageType.CongestionIndex;
            }
            catch
            {
                return false;
            }
        }
    }
}
