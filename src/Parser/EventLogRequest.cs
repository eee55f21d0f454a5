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
            Flags = new List<EventLogRequestFlag>();
        }

        protected override byte[] GetMessageBody()
        {
            var response = new List<byte> { (byte)EventLogMessageType };

            if (DateTime.HasValue)
            {
                response.AddRange(ScatsUtils.DataTimeToDoubleWord(DateTime.Value));
            }

            ushort request = 0;
            if (Flags.Count > 0)
            {
                request = (ushort)EventLogRequestFlag.FlagsPresentFlag;
                foreach (var flag in Flags)
                {
                    request |= (ushort)flag;
                }
            }

            if (AlarmRequest != null)
            {
                request |= (ushort)EventLogRequestFlag.FlagsPresentFlag;
                request |= (ushort)EventLogRequestFlag.AlarmTypeFlag;
            }

            response.Add((byte)request);

            if (AlarmRequest != null)
            {
                var type = (byte)0xFF;
                if (AlarmRequest.RequestAlarmType == EventLogRequestAlarmType.AlarmTypeAllocatedByRta)
                {
                    type = (byte)AlarmRequest.AlarmTypeValue;
                }

                response.Add(type);

                if (AlarmRequest.RequestAlarmType == EventLogRequestAlarmType.ExtendedAlarmTypeAllocatedByRta)
                {
                    response.AddRange(ScatsUtils.UshortToWordBytes(AlarmRequest.AlarmTypeValue));
                }
            }

            if (string.IsNullOrEmpty(TextMessage))
            {
                throw new ArgumentException("TextMessage not set");
            }

            response.AddRange(ScatsUtils.StringToBytes(TextMessage, TextMessageMaxLength));

            return response.ToArray();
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
