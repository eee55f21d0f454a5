/*
 * Builds an ANTTS tag message: a type byte, a timestamp, then one entry per tag with its site id,
 * tag id and extended bytes. Whether tags carry extended data has no field of its own; it is
 * handed to the timestamp encoding, and AnttsResponse reads the same flag from bit 15 of the
 * timestamp word.
 */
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
    public class AnttsRequest : ScatsRequest
    {
        /// <summary>
        /// Validation requires every tag's ExtendingTagData to be exactly this many bytes, so all
        /// tag entries have the same size.
        /// </summary>
        private const ushort ExtendingTagLength = 8;

        public AnttsRequest(AnttsRequestType requestType)
        {
            RequestType = requestType;
            Tags = new List<SiteTag>();
        }

        /// <summary>
        /// Request message part
        /// </summary>
        public AnttsRequestType RequestType { get; set; }

        /// <summary>
        /// UTC Timestamp
        /// </summary>
        public DateTime Timestamp { get; set; }

        public List<SiteTag> Tags { get; set; }

        /// <inheritdoc/>
        public override MessageType MessageType { get { return MessageType.Antts; } }

        /// <inheritdoc/>
        protected override byte[] GetMessageBody()
        {
            var body = new List<byte>()
            {
                (byte) RequestType
            };

            // Any tag sets the extended flag, and since validation demands 8 bytes per tag, each
            // tag then appends its 8 bytes; with no tags the body is only the type byte and the
            // timestamp, and an empty list passes validation.
            bool hasExtendedTagInfo = Tags.Count > 0;

            body.AddRange(Timestamp.TimeStampToWordBytes(hasExtendedTagInfo));

            foreach (var tag in Tags)
            {
                body.AddRange(tag.SiteId.UshortToWordBytes());
                body.AddRange(tag.TagId.UintToDoubleWordBytes());
                if (hasExtendedTagInfo)
                {
                    body.AddRange(tag.ExtendingTagData);
                }
            }

            return body.ToArray();
        }

        /// <inheritdoc/>
        protected override string ValidationError()
        {
            foreach (var tag in Tags)
            {
                var error = ScatsValidation.SiteIdValidation(tag.SiteId, true);
                if (!String.IsNullOrEmpty(error))
                {
                    return $"tag \"{tag.TagId}\" - {error}";
                }

                // TagId is a uint but is limited here to 1 through ushort.MaxValue.
                error = ScatsValidation.RangeValuesValidation(tag.TagId, 1, ushort.MaxValue, "tag id");
                if (!String.IsNullOrEmpty(error))
                {
                    return $"tag \"{tag.TagId}\" - " + error;
                }

                // A null ExtendingTagData gives a null length, which differs from 8, so it fails
                // as well.
                if (tag.ExtendingTagData?.Length != ExtendingTagLength)
                {
                    return $"tag \"{tag.TagId}\" - ExtendingTagData length \"{tag.ExtendingTagData?.Length}\"not valid ({ExtendingTagLength} bytes need)";
                }
            }

            return null;
        }
    }
}
