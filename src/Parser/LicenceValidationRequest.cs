/*
 * Builds a licence validation request whose body is the username and licence key joined by a
 * backslash, encoded as ASCII. ValidationError requires both values, caps the username at 64
 * characters and needs a key of exactly 32.
 */
using System.Text;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class LicenceValidationRequest : ScatsRequest
    {
        private const int MaxUsernameLength = 64;
        private const int LicenceKeyLength = 32;

        public LicenceValidationRequest(string username, string licenceKey)
        {
            this.Username = username;
            this.LicenceKey = licenceKey;
        }

        public override MessageType MessageType => MessageType.LicenceValidation;
        public string Username { get; }
        public string LicenceKey { get; }

        protected override byte[] GetMessageBody()
        {
            // Username\LicenceKey ASCII string
            return Encoding.ASCII.GetBytes($"{Username}\\{LicenceKey}");
        }

        protected override string ValidationError()
        {
            // The emptiness checks come first in the chain, ahead of the Length reads.
            return ScatsValidation.NotNullOrEmptyValidation(Username, nameof(Username))
                   ?? ScatsValidation.NotNullOrEmptyValidation(LicenceKey, nameof(LicenceKey))
                   ?? (Username.Length > MaxUsernameLength ? $"Username too long (max {MaxUsernameLength} ASCII characters)" : null)
                   ?? (LicenceKey.Length != LicenceKeyLength ? $"Licence key not valid ({LicenceKeyLength} ASCII characters)" : null);
        }
    }
}
