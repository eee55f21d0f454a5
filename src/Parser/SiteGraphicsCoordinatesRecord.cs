/*
 * Reads the coordinates record of a site graphics message. The record is a fixed sequence of seven
 * word values and two 5-byte values, read with no loop and no check for the next record's type
 * byte. The index after the last value is handed back so the caller can carry on with the next
 * record.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class SiteGraphicsCoordinatesRecord : SiteGraphicsRecord
    {
        public override SiteGraphicsRecordType RecordType => SiteGraphicsRecordType.Coordinates;
        public override ushort MinRecordBodyLength => 18;
        public int Scale { get; set; }
        public int IntersectionCenterCoordinateX { get; set; }
        public int PictureCenterCoordinateY { get; set; }
        public int SignalGroupDisplayBox1CoordinateX { get; set; }
        public int SignalGroupDisplayBox1CoordinateY { get; set; }
        public int SignalGroupDisplayBox2CoordinateX { get; set; }
        public int SignalGroupDisplayBox2CoordinateY { get; set; }
        public long IntersectionLocationCoordinateX { get; set; }
        public long IntersectionLocationCoordinateY { get; set; }

        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            var iFrom = iRecordBody;

            Scale = response.WordBytesToInt(iFrom, out iFrom);
            // Both centre coordinates are stored with 1024 added, so a raw 1100 becomes 76 and a
            // raw 1000 becomes -24.
            IntersectionCenterCoordinateX = (response.WordBytesToInt(iFrom, out iFrom)) - 1024;
            PictureCenterCoordinateY = (response.WordBytesToInt(iFrom, out iFrom)) - 1024;
            SignalGroupDisplayBox1CoordinateX = response.WordBytesToInt(iFrom, out iFrom);
            SignalGroupDisplayBox1CoordinateY = response.WordBytesToInt(iFrom, out iFrom);
            SignalGroupDisplayBox2CoordinateX = response.WordBytesToInt(iFrom, out iFrom);
            SignalGroupDisplayBox2CoordinateY = response.WordBytesToInt(iFrom, out iFrom);

            // The intersection location takes five bytes per axis, which is why these properties
            // are long rather than int.
            IntersectionLocationCoordinateX = response.BytesToLong(iFrom, 5, out iFrom);
            IntersectionLocationCoordinateY = response.BytesToLong(iFrom, 5, out iFrom);
        
            iResToIncrement = iFrom;
        }
    }
}
