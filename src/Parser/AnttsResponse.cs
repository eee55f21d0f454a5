namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    using DataModel;
    using System;
    using System.Collections.Generic;
    using Tools;

    /// <summary>
    /// This message notifies SCATS sites of Tag Events and supports
    /// synchronisation of sites time of day when PRODUCER ID = 43.
    /// </summary>
    public class AnttsResponse : ScatsResponse
    {
        public override DataModel.MessageType MessageType { get { return DataModel.MessageType.Antts; } }

        /// <summary>
        /// UTC Timestamp
        /// </summary>
        public DateTime? Timestamp { get; set; }

        public List<SiteTag> Tags { get; set; }

        protected override void Parse(byte[] response)
        {
            int startIndex = CountSkippedBytes;
            Timestamp = response.WordBytesToTimeStamp(startIndex, out startIndex);
            // Bit 15 of the timestamp word decides whether each tag carries 8 bytes of extended
            // data.
            bool hasExtendedTagInfo = response.WordBytesToUshort(CountSkippedBytes).BitToBool(15);

            Tags = new List<SiteTag>();
            var dataLen = response.GetMessageDataLength(0);
            // The loop assumes whole tag records. A trailing partial record is read past its end.
            while (startIndex < dataLen)
            {
                var tag = new SiteTag()
                {
                    SiteId = response.WordBytesToUshort(startIndex, out startIndex),
                    TagId = response.DoubleWordBytesToUint(startIndex, out startIndex)
                };

                if (hasExtendedTagInfo)
                {
                    tag.ExtendingTagData = response.GetBytes(startIndex, 8, out startIndex);
                }

                Tags.Add(tag);
            }
        }
    }
}
