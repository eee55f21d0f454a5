/*
 * Decodes an action list reply: an info byte holding the request type and a status, then the
 * region name or site id the reply is for, then action list numbers up to the end of the message
 * data. Only the field matching the request type is set; the other stays null.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    using DataModel;
    using System.Collections.Generic;
    using Tools;

    public class ActionListResponse : ScatsResponse
    {
        /// <inheritdoc/>
        public override MessageType MessageType { get { return MessageType.ActionList; } }

        public ActionListRequestType RequestType { get; set; }

        public ActionListResponseStatus Status { get; set; }

        public string RegionName { get; set; }

        public ushort? SiteId { get; set; }

        public List<ushort> ActionListNumber { get; set; }

        /// <param name="response">Response message from server</param>
        protected override void Parse(byte[] response)
        {
            // Skip message type and phase no
            var startIndex = CountSkippedBytes - 1;
            var info = response.ByteToUshort(startIndex, out startIndex);
            // The request type comes from the bits starting at 0 of this byte, the status from the
            // field starting at bit 4.
            RequestType = (ActionListRequestType)info.BitsToUshort(0, 1);
            Status = (ActionListResponseStatus)info.BitsToUshort(4, 3);

            if (RequestType == ActionListRequestType.Region)
            {
                RegionName = response.BytesToStringWithTrailingZero(startIndex, ScatsConstants.MaxRegionNameLength, out startIndex);
            }
            else if (RequestType == ActionListRequestType.Site)
            {
                SiteId = ScatsUtils.WordBytesToUshort(response, startIndex, out startIndex);
            }

            // One word is read per action list number while the index is below the data length
            // plus 2; a reply with no numbers leaves an empty list, not null.
            var dataLen = response.GetMessageDataLength(0) + 2;
            ActionListNumber = new List<ushort>();
            while (startIndex < dataLen)
            {
                ActionListNumber.Add(ScatsUtils.WordBytesToUshort(response, startIndex, out startIndex));
            }
        }
    }
}
