using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class RampMeteringSystemResponse : ScatsResponse
    {
        /// <summary>
        /// Replies carrying any other sub-command at byte 3 are rejected in IsValidMessageResponse.
        /// </summary>
        private const byte OutputMessageSubCommand = 1;

        public override MessageType MessageType => MessageType.RampMetering;
        public ushort SequenceNumber { get; set; }

        public List<StationInfos> Stations { get; set; }

        protected override void Parse(byte[] response)
        {
            // Index 3 holds the sub-command, so the sequence number is read from index 4.
            var currPosition = 4; //Extended Data starts at byte 4

            SequenceNumber = ScatsUtils.ByteToUshort(response, currPosition, out currPosition);

            //Content is as such:|[E0A67BE4|000001FF|000001FF|000001FF|000001FF...||E0A67BE4|000001FF|000001FF|000001FF|000001FF...|]
            //Read data as long as there is some (Message Data Length - Extended Data Beginning)
            var messageDataLength = ScatsUtils.GetMessageDataLength(response, 0);

            Stations = new List<StationInfos>();
            // Stations are read until the declared message data length; each is a station id
            // double word, a detector count byte, then one word per detector.
            while (currPosition < messageDataLength)
            {
                var station = new StationInfos();
                var stationId = ScatsUtils.DoubleWordBytesToUint(response, currPosition, out currPosition);

                // Station id bits: 0-2 detector category, 3-4 ramp number, 8-23 ramp controller
                // site id.
                station.DetectorCategory = (StationDetectorCategory)ScatsUtils.BitsToUshort(stationId, 0, 3);
                station.RampNumber = ScatsUtils.BitsToUshort(stationId, 3, 2);
                station.RampControllerSiteId = ScatsUtils.BitsToUshort(stationId, 8, 16);

                //Station status:
                //?For each ramp controller site contained in a loop,one or more detector results will be present.
                //?Number of detector results in a loop = 4 (priority queue entry) or 1 (all other station types).
                //?If Ramp Metering has not been enabled at a ramp controller site,all detector results will be 'invalid'.
                var stationDetectors = ScatsUtils.ByteToUshort(response, currPosition, out currPosition);
                // Each detector word has to be read to advance the position, even though the
                // results are not added to the station.
                for (ushort detIndex = 0; detIndex < stationDetectors; detIndex++)
                {
                    var detectorStatus = new StationDetector();
                    var data = ScatsUtils.WordBytesToUshort(response, currPosition, out currPosition);
                    // 0xFF marks a faulty detector; otherwise bits 0-9 hold occupancy and the
                    // remaining bits the count.
                    if (data == 0xFF)
                    {
                        detectorStatus.IsFaulty = true; //detector Faulty
                    }
                    else
                    {
                        detectorStatus.Occupancy = ScatsUtils.BitsToUshort(data, 0, 10);
                        detectorStatus.Count = ScatsUtils.BitsToUshort(data, 10, 15);
                    }
                }
                Stations.Add(station);
            }
        }

        /// <summary>
        /// Any exception, for example a response too short to have byte 3, counts as invalid
        /// instead of being thrown.
        /// </summary>
        protected override bool IsValidMessageResponse(byte[] response)
        {
            try
            {
                return ScatsUtils.IsValidMessage(response, MessageType.RampMetering) &&
                    response[3] == OutputMessageSubCommand;
            }
            catch
            {
                return false;
            }
        }
    }
}
