/*
 * Parses a RailwayLine record into RailwayLineRecord entries, each holding a line number and
 * polylines of three-byte values. One current line is filled as bytes arrive. Byte 64 sets its
 * number and the controller position, a byte from 65 to 71 stores it and opens the next line, and
 * any other byte starts a polyline that runs to a '%' delimiter. The loop ends at a byte equal to
 * a record type value, and the line still open is stored after the loop.
 */
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class SiteGraphicsRailwayLineRecord : SiteGraphicsRecord
    {
        public override SiteGraphicsRecordType RecordType => SiteGraphicsRecordType.RailwayLine;

        public override ushort MinRecordBodyLength => 7;

        /// <summary>
        /// This is set by each byte-64 header, so when several appear only the last value remains.
        /// </summary>
        public int ControllerPosition { get; set; }

        public List<RailwayLineRecord> RailwayLineList { get; set; }

        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            int i = iRecordBody;
            RailwayLineList = new List<RailwayLineRecord>();
            // This is the line being filled; it joins the list only when the next one begins or
            // the loop ends. The list therefore holds one more entry than there are 65 to 71
            // markers, even if the first line never got a header.
            RailwayLineRecord railwayLine = new RailwayLineRecord();

            while (i < response.Length)
            {
                if (Enum.IsDefined(typeof(SiteGraphicsRecordType), (SiteGraphicsRecordType)response[i]))
                {
                    break;
                }

                if (response[i] == 64)                  // new railway line
                {
                    railwayLine.RailwayLineNumber = ScatsUtils.ByteToUshort(response, i, out i) - RecordNumberOffset;                       // railway line number
                    ControllerPosition = (int)ScatsUtils.BytesToLong(response, i, 3, out i);                   // position (metres) from controller
                    // Skips the five bytes after the position; their contents are not read.
                    i += 5;                                                 // unknown - 5 bytes
                }
                else if (response[i] >= 65 && response[i] <= 71)    // new polyline
                {
                    RailwayLineList.Add(railwayLine);
                    railwayLine = new RailwayLineRecord()
                    {
                        RailwayLineNumber = ScatsUtils.ByteToUshort(response, i, out i) - RecordNumberOffset
                    };

                }
                else
                {
                    // A polyline needs at least one three-byte value, so fewer than three
                    // remaining bytes fail the record.
                    if (i + 2 >= response.Length)
                    {
                        throw new System.ComponentModel.DataAnnotations.ValidationException("response too small");
                    }
                    Polyline railwayLinePoints = new Polyline();          // one line consists from more lines connected somehow
                    // The polyline is added to the line only when '%' follows one of its values.
                    // One that reaches the end of the data without a delimiter is dropped.
                    while (i + 2 < response.Length)
                    {
                        railwayLinePoints.Points.Add((int)ScatsUtils.BytesToLong(response, i, 3, out i));   // x or y three bytes
                        if (response[i] == StringDelimiterChar)              // end of polyline points with signal group index
                        {
                            railwayLine.RailwayLines.Add(railwayLinePoints);
                            i++;
                            break;
                        }
                    }
                }
            }
            RailwayLineList.Add(railwayLine);   // add last line
            iResToIncrement = i;
        }
    }
}
