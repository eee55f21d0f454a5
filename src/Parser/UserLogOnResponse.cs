/*
 * Parses a log-on response. Four fields are read one after another from offset 3 with
 * ScatsUtils.ByteToUshort, each call moving the cursor forward. The status value does double duty:
 * the PasswordError value maps to PasswordError, and any other value means SuccessfulLogon and is
 * also stored as UserAccessLevel.
 */
using System.Runtime.CompilerServices;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class UserLogOnResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.UserLogOn;

        public ushort WorkstationNumber { get; set; }

        public ushort SequenceNumber { get; set; }

        public ushort UserId { get; set; }

        public UserLogOnresponseStatus Status { get; set; }

        public ushort UserAccessLevel { get; set; }

        protected override void Parse(byte[] response)
        {
            var cursor = 3;
            WorkstationNumber = ScatsUtils.ByteToUshort(response, cursor, out cursor);
            SequenceNumber = ScatsUtils.ByteToUshort(response, cursor, out cursor);
            UserId = ScatsUtils.ByteToUshort(response, cursor, out cursor);
            var status = ScatsUtils.ByteToUshort(response, cursor, out cursor);
            // Any raw value other than PasswordError becomes SuccessfulLogon, so a status that is
            // neither value cannot be told apart from a successful logon.
            Status = (UserLogOnresponseStatus)status == UserLogOnresponseStatus.PasswordError ? UserLogOnresponseStatus.PasswordError : UserLogOnresponseStatus.SuccessfulLogon;
            if (Status == UserLogOnresponseStatus.SuccessfulLogon)
            {
                UserAccessLevel = status;
            }
            
        }
    }
}
