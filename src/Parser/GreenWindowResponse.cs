/*
 * Reads a green window reply, starting at offset 3 past the header. It takes a 2-byte request id,
 * then appends 3-byte records of site number and status to SiteList until the data runs out.
 */
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class GreenWindowResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.GreenWindow;

        public ushort RequestId { get; set; }
        public List<SiteGreenWindowresponse> SiteList { get; set; } = new List<SiteGreenWindowresponse>();

        protected override void Parse(byte[] response)
        {
            int iRes = 3;
            RequestId = ScatsUtils.WordBytesToUshort(response, iRes, out iRes); // 2 bytes REQUESTID
            var responseLength = Math.Min(ScatsUtils.GetMessageDataLength(response, 0), response.Length); // Get resonse length from data header, - 3 for PollId, MessageType and Length
            // The loop stops at the smaller of the header length and the array length, and it
            // needs 3 whole bytes for each record. With an 11-byte array and the id ending at
            // offset 5, records start at 5 and 8, unless the header length cuts them off sooner.
            while (iRes < responseLength && iRes + 3 <= response.Length)
            {
                var siteGWStatus = new SiteGreenWindowresponse
                {
                    SiteId = ScatsUtils.WordBytesToUshort(response, iRes, out iRes), // 2 bytes SITENO
                    Status = (SiteGreenWindowStatus)ScatsUtils.ByteToUshort(response, iRes, out iRes) // 1 byte STATUS
                };
                SiteList.Add(siteGWStatus); // SiteNo + Status until end of message
            }
        }
    }
}
