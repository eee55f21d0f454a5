/*
 * Reads the location record of a site graphics message as three strings in a fixed order: suburb
 * name, division and map reference, each ended by StringDelimiterChar. Each read starts where the
 * previous one stopped, and the final index is handed back to the caller.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class SiteGraphicsLocationRecord : SiteGraphicsRecord
    {
        public override SiteGraphicsRecordType RecordType => SiteGraphicsRecordType.Location;
        public override ushort MinRecordBodyLength => 6;
        public string SuburbName { get; set; }
        public string RtaDivision { get; set; }
        public string UbdMapReference { get; set; }

        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            var iFrom = iRecordBody;
            SuburbName = response.BytesToStringWithCharEnding(iFrom, StringDelimiterChar, out iFrom);
            RtaDivision = response.BytesToStringWithCharEnding(iFrom, StringDelimiterChar, out iFrom);
            UbdMapReference = response.BytesToStringWithCharEnding(iFrom, StringDelimiterChar, out iFrom);

            iResToIncrement = iFrom;
        }
    }
}
