/*
 * Reads a licence validation reply from offset 3: a status byte and, only on success, the protocol
 * version byte, a 2-byte host version and a build number byte, in that order.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class LicenceValidationResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.LicenceValidation;

        public ushort? ItsProtocolVersion { get; set; }
        public string HostVersion { get; set; }
        public ushort? HostBuildNumber { get; set; }
        public ValidationStatus ValidationStatus { get; set; }

        protected override void Parse(byte[] response)
        {
            int iRes = 3;
            ValidationStatus = (ValidationStatus)ScatsUtils.ByteToUshort(response, iRes, out iRes);

            // On any other status, the version and build properties stay unset.
            if (ValidationStatus == ValidationStatus.Success)
            {
                ItsProtocolVersion = ScatsUtils.ByteToUshort(response, iRes, out iRes);
                HostVersion = ScatsUtils.WordBytesToVersionString(response, iRes, out iRes); // 2 bytes version
                HostBuildNumber = ScatsUtils.ByteToUshort(response, iRes, out iRes);
            }
        }
    }
}
