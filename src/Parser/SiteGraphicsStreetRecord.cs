/*
 * Parses a Street record into StreetDetails entries, each an index number followed by a name that
 * ends at '%'. Reading stops at a byte that equals a defined record type, and the index after the
 * last street is returned.
 */
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
	/// <summary>
	/// Class responsible for parsing site graphics response from a Elvovia TC Omnia system
	/// </summary>
	public class SiteGraphicsStreetRecord : SiteGraphicsRecord
    {
        public override SiteGraphicsRecordType RecordType => SiteGraphicsRecordType.Street;

        public override UInt16 MinRecordBodyLength => 3;

        public List<StreetDetails> StreetList { get; set; }

        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            int i = iRecordBody;
            // A new list is made on every call, so only the latest parse is kept.
            StreetList = new List<StreetDetails>();
            while (i < response.Length)
            {
                if (Enum.IsDefined(typeof(SiteGraphicsRecordType), (SiteGraphicsRecordType)response[i]))
                {
                    break;
                }
                // The index loses 32 and RecordNumberOffset, so a read value of 96 gives index 1.
                // The name is then read from the new position up to the '%' delimiter.
                StreetList.Add(new StreetDetails()
                {
                    IndexNumber = response.ByteToUshort(i, out i) - 32 - RecordNumberOffset,  // '<sp>'UshortToSixel - 'A'UshortToSixel
                    StreetName = response.BytesToStringWithCharEnding(i, StringDelimiterChar, out i)
                });
            }
            iResToIncrement = i;
        }

    }
}
