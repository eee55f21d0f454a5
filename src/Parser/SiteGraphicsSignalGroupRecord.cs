/*
 * Parses a SignalGroup record into SignalGroupDetails, one per group. Each entry is a group number
 * followed by a sixel-coded word that packs the arm numbers, direction type and box flag. Reading
 * stops at a byte that equals a defined record type, and the index after the last group is
 * returned.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
	/// <summary>
	/// Class responsible for parsing site graphics response from a Elvovia TC Omnia system
	/// </summary>
	public class SiteGraphicsSignalGroupRecord : SiteGraphicsRecord
    {
        public override SiteGraphicsRecordType RecordType => SiteGraphicsRecordType.SignalGroup;

        public override UInt16 MinRecordBodyLength => 6;

        public List<SignalGroupDetails> SignalGroups { get; set; }

        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            int i = iRecordBody;
            SignalGroups = new List<SignalGroupDetails>();
            while (i < response.Length)
            {
                if (Enum.IsDefined(typeof(SiteGraphicsRecordType), (SiteGraphicsRecordType)response[i]))
                {
                    break;
                }
                // RecordNumberOffset is taken off the group number, so a read value of 64 gives
                // group 1.
                SignalGroupDetails sg = new SignalGroupDetails()
                {
                    SignalGroupNumber = response.ByteToUshort(i, out i) - RecordNumberOffset
                };

                // SixelDecodeWord moves i forward by reference, past the encoded word.
                int iWord = response.SixelDecodeWord(ref i);                  // NOT! SixelDecode
                // Field widths of 4, 4, 3 and 1 bits at offsets 0, 4, 8 and 11 fill twelve bits
                // without overlap. The enums get the raw values, so Type ranges from 0 to 7 and
                // DisplayInBox is 0 or 1.
                sg.EntryArmNumber = iWord.BitsToInt(0, 4);
                sg.ExitArmNumber = iWord.BitsToInt(4, 4);
                sg.Type = (SignalGroupDirectionType)iWord.BitsToInt(8, 3);
                sg.DisplayInBox= (SignalGroupBox)iWord.BitsToInt(11, 1);
                // the rest is not encoded in sixels

                Logger.Debug("Site graphics signal " + sg.SignalGroupNumber.ToString() + " arm " + sg.EntryArmNumber.ToString() + " type " + sg.Type.ToString());
                // Signal groups are appended in the order they appear in the record.
                SignalGroups.Add(sg);
            }
            iResToIncrement = i;
        }

    }
}
