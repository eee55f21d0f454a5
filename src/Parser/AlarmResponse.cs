/*
 * Decodes an alarm reply. A flags byte after the skipped header tells whether the message is the
 * first and the last of a group, the update type, and whether it carries area names or alarm
 * records. Area names arrive as one zero-terminated, comma-separated string; alarm records each
 * start with their own length byte and hold optional fields in a fixed order. Either AreaNames or
 * Alarms is filled, and the other stays null.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    using DataModel;
    using System;
    using System.Collections.Generic;
    using Tools;

    public class AlarmResponse : ScatsResponse
    {
        public override MessageType MessageType { get { return MessageType.Alarm; } }

        /// <summary>
        /// When this flag is true.
        /// There's no more processing. All other returned blocks are invalid.
        /// </summary>
        public bool IsFirstRecord { get; set; }

        /// <summary>
        /// When this flag is true. 
        /// This is the last required message. 
        /// This enables a set of messages to be handled as a group.
        /// </summary>
        public bool IsLastRecord { get; set; }

        public AlarmUpdateType UpdateType { get; set; }

        public List<string> AreaNames { get; set; }

        public List<AlarmInfos> Alarms { get; set; }

        protected override void Parse(byte[] response)
        {           //Skip message type and Request No, 3 byte
            int startIndex = CountSkippedBytes - 1;
            var info = response.ByteToUshort(startIndex, out startIndex);
            // Both record flags are inverted: each is true when its bit is clear.
            IsFirstRecord = !info.BitToBool(0);
            IsLastRecord = !info.BitToBool(1);
            UpdateType = (AlarmUpdateType)info.BitsToUshort(2, 1);

            // Bit 4 set means the body is the area name list instead of alarm records.
            if (info.BitToBool(4))
            {
                AreaNames = new List<string>();

                //The area names are stored as a comma separated list of 6 character string terminated with a zero
                var areaNames = response.BytesToStringWithTrailingZero(startIndex, 127, out startIndex);
                // The read stops at the zero or after 127 bytes; if it gives an empty string,
                // Split still yields one empty name.
                AreaNames.AddRange(areaNames.Split(','));
            }
            else
            {
                var dataLen = response.GetMessageDataLength(0);
                Alarms = new List<AlarmInfos>();
                while (startIndex < dataLen)
                {
                    // Each record begins with a length byte counting the bytes after it, so
                    // nextItemStartIndex is where the following record begins.
                    var len = response.ByteToUshort(startIndex, out startIndex);
                    var nextItemStartIndex = startIndex + len;

                    // Every later field is read only while the index is still inside the record,
                    // so a short record fills just its leading fields: a record whose length
                    // covers only the alarm id gives an AlarmInfos with only AlarmId set. A zero
                    // length adds no alarm.
                    if (startIndex < nextItemStartIndex)
                    {
                        var alarmInfo = new AlarmInfos();
                        Alarms.Add(alarmInfo);
                        alarmInfo.AlarmId = response.DoubleWordBytesToUint(startIndex, out startIndex);

                        if (startIndex < nextItemStartIndex)
                        {
                            // This is SCATS GPS dates, store as UTC
                            alarmInfo.AlarmDateTime = response.DoubleWordToDataTime(startIndex, out startIndex, DateTimeKind.Utc);
                            // The 4 bytes after the alarm time are skipped and not stored.
                            startIndex += 4;

                            if (startIndex < nextItemStartIndex)
                            {
                                alarmInfo.AcknowledgementDateTime = response.DoubleWordToDataTime(startIndex, out startIndex, DateTimeKind.Utc);

                                if (startIndex < nextItemStartIndex)
                                {
                                    // One flag byte supplies the alarm and acknowledgement status
                                    // and four booleans; bit 5 is not read.
                                    var flags = response.ByteToUshort(startIndex, out startIndex);
                                    alarmInfo.AlarmStatus = (AlarmStatus)flags.BitsToUshort(0, 1);
                                    alarmInfo.AcknowledgementStatus = (AlarmAcknowledgementStatus)flags.BitsToUshort(1, 1);
                                    alarmInfo.IsStatusMessage = flags.BitToBool(2);
                                    alarmInfo.IsHiddenAlarm = flags.BitToBool(3);
                                    alarmInfo.IsClearableAlarm = flags.BitToBool(4);
                                    alarmInfo.IsTestSite = flags.BitToBool(6);

                                    if (startIndex < nextItemStartIndex)
                                    {
                                        alarmInfo.AcknowledgementUserId = response.ByteToUshort(startIndex, out startIndex);

                                        if (startIndex < nextItemStartIndex)
                                        {
                                            alarmInfo.AreaNameId = response.ByteToUshort(startIndex, out startIndex);

                                            if (startIndex < nextItemStartIndex)
                                            {
                                                // Remarks are read up to a zero or 100 bytes.
                                                alarmInfo.Remarks = response.BytesToStringWithTrailingZero(startIndex, 100, out startIndex);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The next record starts where the length byte says, whatever was read.
                    startIndex = nextItemStartIndex;
                }
            }
        }
    }
}
