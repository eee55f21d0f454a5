/*
 * Builds the body of a site status request. The body starts with one byte that packs the request
 * type, the subtype and two presence flags. An optional default data-option word follows, then one
 * entry per site. Each option list is merged by OR-ing its enum values into a ushort, so a
 * repeated option has no extra effect. Whether site entries carry their own option word is decided
 * from the first site alone, and that choice applies to every site. ValidationError returns null,
 * so this request never reports a validation error.
 */
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class SiteStatusRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.SiteStatus;
        public SiteStatusRequestType RequestType { get; set; }
        public SiteStatusRequestSubType RequestSubType { get; set; }
        public List<SiteStatusRequestDataOption> DefaultRequestDataOptions { get; } = new List<SiteStatusRequestDataOption>();
        public List<SiteDataTypes> Sites { get; } = new List<SiteDataTypes>();

        protected override byte[] GetMessageBody()
        {
            List<byte> retList = new List<byte>();
            
            // RequestType goes in unshifted. Bit 1 (default options present) and bit 2 (site
            // options present) are then OR-ed into the same low nibble.
            var firstByte = (int)RequestType; // bits 0-3
            firstByte |= (DefaultRequestDataOptions.Count > 0 ? 0b0000_0010 : 0);
            // Only the first site is checked. If it has no options, no site gets an option word,
            // even when later sites have options. If it has options, every site gets a word, and a
            // site with an empty list sends zero.
            var siteSpecificDataOptionsArePresent = Sites.Count > 0 && Sites.First().RequestDataOptions.Count > 0;
            if (siteSpecificDataOptionsArePresent)
            {
                firstByte |= 0b0000_0100;
            }
            // Example: subtype 3, request type 1 and some default options give 0x30 | 0x02 | 0x01
            // = 0x33.
            firstByte |= ((int)RequestSubType << 4); // bits 4-7

            retList.Add((byte)firstByte);


            if (DefaultRequestDataOptions.Count > 0)
            {
                ushort requestDataOptions = 0;

                foreach (var dataOpt in DefaultRequestDataOptions)
                {
                    requestDataOptions |= (ushort)dataOpt;
                }

                retList.AddRange(ScatsUtils.UshortToWordBytes(requestDataOptions));
                Logger.Debug($"site status message request DefaultRequestDataOptions flags: {ScatsUtils.WordToBitString(requestDataOptions)}");
            }

            if (Sites.Count > 0)
            {
                foreach (var siteSpecificDataOption in Sites)
                {
                    // Each site entry is its id followed, only when the flag is set, by its option
                    // word, so every entry in one message has the same width.
                    retList.AddRange(ScatsUtils.UshortToWordBytes(siteSpecificDataOption.SiteId));

                    ushort requestSiteSpecificDataOptions = 0;
                    if (siteSpecificDataOptionsArePresent)
                    {
                        foreach (var opt in siteSpecificDataOption.RequestDataOptions)
                        {
                            requestSiteSpecificDataOptions |= (ushort)opt;
                        }

                        retList.AddRange(ScatsUtils.UshortToWordBytes(requestSiteSpecificDataOptions));
                    }
                    // Without the site-options flag, the logged value is 0 even though no word was
                    // sent.
                    Logger.Debug($"site status message request for SiteID = {siteSpecificDataOption.SiteId} SiteSpecificDataOptions flags: {ScatsUtils.WordToBitString(requestSiteSpecificDataOptions)}");
                }
            }
            
            return retList.ToArray();
        }


        protected override string ValidationError() => null;
    }
}
