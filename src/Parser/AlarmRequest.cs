/*
 * Builds an alarm request body and validates it, with the request type deciding whether anything
 * follows the type byte.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    using DataModel;
    using System;
    using System.Collections.Generic;
    using Tools;

    public class AlarmRequest : ScatsRequest
    {
        public AlarmRequest(AlarmRequestType requestType)
        {
            RequestType = requestType;
        }

        public override MessageType MessageType { get { return MessageType.Alarm; } }

        public AlarmRequestType RequestType { get; set; }

        public ushort UserId { get; set; }

        /// <summary>
        /// Getter-only list filled by the caller; each id is sent as one double word.
        /// </summary>
        public List<UInt32> AlarmIds { get; } = new List<UInt32>();

        protected override byte[] GetMessageBody()
        {
            List<byte> body = new List<byte>()
            {
                (byte) RequestType
            };

            // Types up to ConnectToAlarmManager are query-only and carry just the type byte. Later
            // types add the user id, 3 padding bytes, and a double word per alarm id.
            if (RequestType > AlarmRequestType.ConnectToAlarmManager)
            {
                // Only the low byte of UserId goes into the message.
                body.Add((byte)UserId);
                body.AddRange(new byte[3]);

                foreach (uint id in AlarmIds)
                {
                    body.AddRange(id.UintToDoubleWordBytes());
                }
            }

            return body.ToArray();
        }

        protected override string ValidationError()
        {
            // Query-only types carry no user or alarm ids, so they always pass.
            if (RequestType <= AlarmRequestType.ConnectToAlarmManager)
            {
                return null;
            }

            // The ?? chain returns the user id error if there is one, otherwise the empty-list
            // error; a user id of 0 is reported before an empty AlarmIds.
            return ScatsValidation.UserIdValidation(UserId) ?? ScatsValidation.NotNullOrEmptyValidation(AlarmIds, "AlarmIds");
        }
    }
}
