/*
 * Builds a user log-on request. Workstation number, sequence number and user id are each cut down
 * to one byte, followed by the bytes that ScatsUtils.EncryptPassword produces from the password
 * and the application name. The constructor fixes the workstation number at 0x02. SequenceNumber
 * stays 0 unless it is set before the body is built. Validation checks sequence number, user id,
 * password and application name in that order and returns the first error.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class UserLogOnRequest : ScatsRequest
    {
        public UserLogOnRequest (ushort userId, string password, string itsApplicationName)
        {
            UserId = userId;
            Password = password;
            ItsApplicationName = itsApplicationName;
            WorkstationNumber = 0x02;
        }

        public override MessageType MessageType => MessageType.UserLogOn;

        public ushort WorkstationNumber { get; set; }

        public ushort SequenceNumber { get; set; }

        public ushort UserId { get; set; }

        public string Password { get; set; }

        public string ItsApplicationName { get; set; }

        protected override byte[] GetMessageBody()
        {
            // Casting a ushort to byte keeps only its low 8 bits. Example: user id 300 (0x12C) is
            // sent as 0x2C.
            List<byte> retList = new List<byte>
            {
                (byte) WorkstationNumber, (byte) SequenceNumber, (byte) UserId
            };
            var encryptedPassword = ScatsUtils.EncryptPassword(Password, ItsApplicationName);
            retList.AddRange(encryptedPassword);

            return retList.ToArray();
        }
        
        protected override string ValidationError()
        {
            return
                ScatsValidation.SequenceNumberValidation(SequenceNumber) ??
                ScatsValidation.UserIdValidation(UserId) ??
                ScatsValidation.NotNullOrEmptyValidation(Password, "password") ??
                ScatsValidation.NotNullOrEmptyValidation(ItsApplicationName, nameof(ItsApplicationName));
        }
    }
}
