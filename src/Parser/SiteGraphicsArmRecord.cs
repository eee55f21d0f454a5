/*
 * Reads the arm entries of a site graphics message, one ArmDetails after another, starting at the
 * record body. Reading stops when the array ends or when a byte equals a defined record type,
 * which marks the next record. Each arm is a fixed run of numbers, short strings, a 32-bit lane
 * direction mask and a 3-byte link to the next intersection. The index where reading stopped is
 * handed back so the caller can continue from there.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class SiteGraphicsArmRecord : SiteGraphicsRecord
    {
        public override SiteGraphicsRecordType RecordType => SiteGraphicsRecordType.Arm;
        public override ushort MinRecordBodyLength => 29;
        public List<ArmDetails> ArmList { get; set; }

        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            var i = iRecordBody;
            ArmList = new List<ArmDetails>();
            while (i < response.Length)
            {
                // A byte that is a defined record type belongs to the next record, so it is left
                // unread.
                if (System.Enum.IsDefined(typeof(SiteGraphicsRecordType), (SiteGraphicsRecordType)response[i]))
                {
                    break;
                }

                var arm = new ArmDetails();
                // Numbers arrive shifted by RecordNumberOffset, and the street name index carries
                // a further 32 that is also removed.
                arm.ArmNumber = response.ByteToUshort(i, out i) - RecordNumberOffset;
                arm.StreetNameIndex = response.ByteToUshort(i, out i) - 32 - RecordNumberOffset;
                arm.AngleOfArm = response.WordBytesToInt(i, out i);
                arm.Offset = response.WordBytesToInt(i, out i);
                arm.LaneConfiguration = response.WordBytesToInt(i, out i);
                arm.PedestrianType = response.BytesToStringWithTrailingZero(i, 2, out i);
                arm.MedianType = response.BytesToStringWithTrailingZero(i, 1, out i);
                arm.Break = response.BytesToStringWithTrailingZero(i, 1, out i);
                arm.Side1 = response.WordBytesToInt(i, out i);
                arm.Side2 = response.WordBytesToInt(i, out i);
                arm.Entry = response.WordBytesToInt(i, out i);
                arm.Exit = response.WordBytesToInt(i, out i);
                arm.ExitArm = response.ByteToUshort(i, out i);
                arm.SlipLanePedestrianCrossing = response.BytesToStringWithTrailingZero(i, 2, out i);
                arm.PedestrianCrossingPosition = response.WordBytesToInt(i, out i);
                var laneDirectionsBits = response.DoubleWordBytesToUint(i, out i);
                var laneDirections = new LaneDirections();
                var laneNumber = 1;
                // The 32 direction bits are split into groups of three per lane, with j % 3
                // picking the arrow. A new lane starts at every multiple of 3, so lanes 1 to 10
                // get three bits each and lane 11 only bits 30 and 31. With bits 0 and 4 set, lane
                // 1 gets arrow 0 and lane 2 gets arrow 1.
                for (var j = 0; j < 32; j++)
                {
                    if (j > 0 && j % 3 == 0)
                    {
                        arm.LaneDirectionsList.Add(laneDirections);
                        laneDirections = new LaneDirections();
                        laneNumber++;
                    }

                    laneDirections.LaneNumber = laneNumber;
                    if (laneDirectionsBits.BitToBool(j))
                    {
                        laneDirections.Directions.Add((LaneArrow) (j % 3));
                    }
                }

                // The lane still open after the loop is added here, so every arm gets eleven
                // entries, including lanes with no arrows.
                arm.LaneDirectionsList.Add(laneDirections);
                arm.NextIntersectionAlongArm = (int) response.BytesToLong(i, 3, out i);
                ArmList.Add(arm);
            }

            iResToIncrement = i;
        }
    }
}
