/*
 * Recognises and parses the acknowledge reply to a site status request, which lists site ids under
 * two tags, unknown or inaccessible. IsSiteStatusAcknowledge tells such a reply apart by the
 * 0xFFFF word at offset 3. Parse then reads the tagged lists from offset 5 onward.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
	/// <summary>
	/// Class responsible for parsing site status acknowledge response from a Elvovia TC Omnia system
	/// </summary>
	public class SiteStatusAcknowledgeResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.SiteStatus;

        public List<ushort> UnknownSites { get; set; }
        public List<ushort> InaccesibleSites { get; set; }

        public static bool IsSiteStatusAcknowledge(byte[] response)
        {
            try
            {
                // Any exception raised while checking gives false instead of propagating.
                return response.IsValidMessage((MessageType.SiteStatus)) && response.WordBytesToUshort(3) == 0xFFFF;
            }
            catch { return false; }
        }

        protected override void Parse(byte[] response)
        {
            // Both lists are recreated on each parse, and blocks with the same tag add to the same
            // list.
            UnknownSites = new List<ushort>();
            InaccesibleSites = new List<ushort>();
            int MessageDataLength = response.GetMessageDataLength();
            int index = 5;

            // Each block is a tag byte, a count byte and that many word-sized site ids. Tag 1
            // fills UnknownSites and tag 2 fills InaccesibleSites. For example, tag 2, count 2 and
            // two words add two inaccessible sites.
            while (index < MessageDataLength)
            {
                // Any other tag reads nothing more, so the following byte is taken as the next
                // tag.
                int listType = response.ByteToUshort(index, out index);    // 1 or 2 unknown/inacc sites
                if (listType == 1)
                {
                    ushort len = response.ByteToUshort(index, out index);
                    for (int i = 0; i < len; i++)
                    {
                        UnknownSites.Add(response.WordBytesToUshort(index, out index));
                    }
                }
                else if (listType == 2)
                {
                    ushort len = response.ByteToUshort(index, out index);
                    for (int i = 0; i < len; i++)
                    {
                        InaccesibleSites.Add(response.WordBytesToUshort(index, out index));
                    }
                }
            }
        }
    }
}
