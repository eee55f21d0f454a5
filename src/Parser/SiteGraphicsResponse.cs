/*
 * Parses a site graphics reply made of a status value, the site id and then a run of records, each
 * starting with a type byte. For each type, NewRecord builds the matching parser, whose MergeFrom
 * reads the body and returns the index where the next type byte sits. The parsed records are kept
 * in Data by type.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
	/// <summary>
	/// Class responsible for parsing site graphics within a Elvovia TC Omnia system
	/// </summary>
	public class SiteGraphicsResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.SiteGraphics;

        public ushort SiteId { get; set; }
        public SiteGraphicsResponseStatus Status { get; set; }
        
        public Dictionary<SiteGraphicsRecordType,SiteGraphicsRecord> Data { get; set; }

        protected override void Parse(byte[] response)
        {
            int index = 3; // index to data
            // A status other than success is only logged, and parsing carries on anyway.
            Status = (SiteGraphicsResponseStatus)response.ByteToUshort(index, out index);
            if (Status != SiteGraphicsResponseStatus.Success)
            {
                Logger.Debug("SiteGraphicsResponse: " + Status.ToString());
            }

            SiteId = response.WordBytesToUshort(index,out index);
            Logger.Info("Site graphics site " + SiteId.ToString());

            int MessageDataLength = response.GetMessageDataLength() + 2;    // MessageDataLength = end of the records, from message type to CRC including

            Data = new Dictionary<SiteGraphicsRecordType, SiteGraphicsRecord>();
            while (index < MessageDataLength)
            {
                SiteGraphicsRecordType recordType = (SiteGraphicsRecordType)response.ByteToUshort(index, out index);

                SiteGraphicsRecord sgRecord = recordType.NewRecord();
                // When no parser exists for a type, only the type byte has been consumed, so the
                // next byte is read as a new type.
                if (sgRecord != null)
                {
                    sgRecord.MergeFrom(response, index, out index);
                }
                // A repeated type is still parsed so the index stays correct, but the first record
                // of that type stays in Data.
                if (sgRecord != null && !Data.ContainsKey(recordType))
                {
                    Data.Add(recordType, sgRecord);
                }
            }
        }
    }
}
