/*
 * Builds a detector congestion request: the DetectorCongestion sub-type byte followed by each
 * requested site id as a word, in list order.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class DetectorCongestionIndexRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.Congestion;
        public List<ushort> SiteIds { get; set; }

        protected override byte[] GetMessageBody()
        {
            var result = new List<byte> {(byte)CongestionMessageType.DetectorCongestion};
            // Duplicate ids are sent as given.
            foreach (var siteId in SiteIds)
            {
                result.AddRange(ScatsUtils.UshortToWordBytes(siteId));
            }

            return result.ToArray();
        }

        protected override string ValidationError()
        {
            // A null or empty SiteIds list is rejected, so a valid request names at least one
            // site.
            return ScatsValidation.NotNullOrEmptyValidation(SiteIds, "SiteIds");
        }
    }
}
