/*
 * Builds and checks an event log request body. GetMessageBody writes, in order, the event log
 * message type byte, an optional date-time double word, one flags byte, an optional alarm type
 * block and the text message, passed to StringToBytes with a limit of 100. ValidationError checks
 * alarm type ranges and that AlarmTypeFlag comes with an AlarmRequest, while the text message
 * being set is enforced only when the body is built.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class EventLogRequest : ScatsRequest
    {
        private const ushort TextMessageMaxLength = 100;

        public override MessageType MessageType => MessageType.EventLog;
        public EventLogMessageType EventLogMessageType { get; set; }
        public DateTime? DateTime { get; set; }
        public List<EventLogRequestFlag> Flags { get; }
        public EventLogRequestAlarm AlarmRequest { get; set; }
        public string TextMessage { get; set; }

        /// <inheritdoc />
        public EventLogRequest()
        {
            // Created once with no setter, so callers add flags to this list rather than replace
            // it.
            Flags = new List<EventLogRequestFlag>();
        }

        protected override byte[] GetMessageBody()
        {
            var body = new List<byte> { (byte)EventLogMessageType };

            if (DateTime.HasValue)
            {
                body.AddRange(ScatsUtils.DataTimeToDoubleWord(DateTime.Value));
            }

            // Example: Flags holding one flag F gives FlagsPresentFlag | F; an empty list leaves 0
            // unless AlarmRequest is set.
            ushort flags = 0;
            if (Flags.Count > 0)
            {
                flags = (ushort)EventLogRequestFlag.FlagsPresentFlag;
                foreach (var flag in Flags)
                {
                    flags |= (ushort)flag;
                }
            }

            // An AlarmRequest sets both the present and alarm type bits even when Flags is empty,
            // matching the alarm block written after the flags byte.
            if (AlarmRequest != null)
            {
                flags |= (ushort)EventLogRequestFlag.FlagsPresentFlag;
                flags |= (ushort)EventLogRequestFlag.AlarmTypeFlag;
            }

            body.Add((byte)flags);

            if (AlarmRequest != null)
            {
                // Only AlarmTypeAllocatedByRta puts its value in this byte; every other type
                // writes 0xFF, and the extended type then adds its value as a word.
                var type = (byte)0xFF;
                if (AlarmRequest.RequestAlarmType == EventLogRequestAlarmType.AlarmTypeAllocatedByRta)
                {
                    type = (byte)AlarmRequest.AlarmTypeValue;
                }

                body.Add(type);

                if (AlarmRequest.RequestAlarmType == EventLogRequestAlarmType.ExtendedAlarmTypeAllocatedByRta)
                {
                    body.AddRange(ScatsUtils.UshortToWordBytes(AlarmRequest.AlarmTypeValue));
                }
            }

            // Checked here rather than in ValidationError, so a missing text only surfaces as an
            // ArgumentException while the body is built.
            if (string.IsNullOrEmpty(TextMessage))
            {
                throw new ArgumentException("TextMessage not set");
            }

            body.AddRange(ScatsUtils.StringToBytes(TextMessage, TextMessageMaxLength));

            return body.ToArray();
        }

        protected override string ValidationError()
        {
            if (AlarmRequest != null)
            {
                if (AlarmRequest.RequestAlarmType == EventLogRequestAlarmType.AlarmTypeAllocatedByRta)
                {
                    var message = ScatsValidation.RangeValuesValidation(AlarmRequest.AlarmTypeValue, 1, 254, "AlarmRequest.AlarmTypeValue");
                    if (!string.IsNullOrEmpty(message))
                    {
                        return message;
                    }
                }

                if (AlarmRequest.RequestAlarmType == EventLogRequestAlarmType.ExtendedAlarmTypeAllocatedByRta)
                {
                    var message = ScatsValidation.RangeValuesValidation(AlarmRequest.AlarmTypeValue, 1, 65535, "AlarmRequest.AlarmTypeValue");
                    if (!string.IsNullOrEmpty(message))
                    {
                        return message;
                    }
                }
            }

            foreach (var flag in Flags)
            {
                if (flag == EventLogRequestFlag.AlarmTypeFlag && AlarmRequest == null)
                {
                    return "AlarmRequest not set";
                }
            }

            return null;
        }
    }
}
