/*
 * Reads detector entries of a site graphics message, four single-byte fields each. Reading stops
 * when the array ends or a byte equal to a defined record type starts the next record, and the
 * index where it stopped is handed back.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class SiteGraphicsDetectorRecord : SiteGraphicsRecord
    {
        public override SiteGraphicsRecordType RecordType => SiteGraphicsRecordType.Detector;
        public override ushort MinRecordBodyLength => 4;
        public List<DetectorDetails> Detectors { get; set; }

        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            var iFrom = iRecordBody;
            Detectors = new List<DetectorDetails>();
            while (iFrom < response.Length)
            {
                if (System.Enum.IsDefined(typeof(SiteGraphicsRecordType), (SiteGraphicsRecordType)response[iFrom]))
                {
                    break;
                }

                var detectors = new DetectorDetails();
                detectors.DetectorNumber = response.ByteToUshort(iFrom, out iFrom) - RecordNumberOffset;
                detectors.ArmNumber = response.ByteToUshort(iFrom, out iFrom) - RecordNumberOffset;
                // Lane numbers carry an extra 32 beyond RecordNumberOffset.
                detectors.LaneNumber = response.ByteToUshort(iFrom, out iFrom) - 32 - RecordNumberOffset;
                // After the offset and 4 are removed, the value is masked to its low five bits, so
                // the position is always 0 to 31. A value of 2 after the offset gives -2 & 0x1f =
                // 30.
                detectors.DetectorPosition = (response.ByteToUshort(iFrom, out iFrom) - RecordNumberOffset - 4) & 0x1f; 
                Detectors.Add(detectors);
                Logger.Debug($"Site graphics detector {detectors.DetectorNumber,2} arm {detectors.ArmNumber} lane {detectors.LaneNumber} position {detectors.DetectorPosition}");
            }

            iResToIncrement = iFrom;
        }
    }
}
