/*
 * Parses a strategic monitor response, reading the status from offset 3. Only the data status goes
 * on to read the region name and copy the remaining payload into StrategicMonitorData. Exactly two
 * bytes left after the name means the end of data: IsEndOfData is set and StrategicMonitorData
 * stays null.
 */
using System.Runtime.CompilerServices;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class StrategicMonitorResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.StrategicMonitor;

        public StrategicMonitorresponseStatus Status { get; set; }

        public string RegionName { get; set; }

        public byte[] StrategicMonitorData { get; set; }

        public bool IsEndOfData { get; set; }

        protected override void Parse(byte[] response)
        {
            var cursor = 3;
            Status = (StrategicMonitorresponseStatus)ScatsUtils.ByteToUshort(response, cursor, out cursor);
            if (Status == StrategicMonitorresponseStatus.StrategicMonitorData)
            {
                RegionName = ScatsUtils.BytesToStringWithTrailingZero(response, cursor, ScatsConstants.MaxRegionNameLength, out cursor);

                // Gives the number of bytes after the region name: the length reported by
                // GetMessageDataLength for the message at offset 0, minus the current cursor.
                var messageDataLength = ScatsUtils.GetMessageDataLength(response, 0) - cursor;
                if (messageDataLength == 2)
                {
                    IsEndOfData = true;
                    return;
                }

                // Clamps the copy to what the array actually holds and never below zero. Example:
                // the header claims 50 bytes, but only 30 remain after the cursor, so 30 are
                // copied.
                messageDataLength = System.Math.Max(0, System.Math.Min(messageDataLength, response.Length - cursor));
                StrategicMonitorData = new byte[messageDataLength];
                System.Array.Copy(response, cursor, StrategicMonitorData, 0, messageDataLength);
            }
        }
    }
}
