/*
 * Reads the client id from the single byte right after the skipped header bytes, with the message
 * typed as RegisterServer.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    using DataModel;
    using Tools;

    public class ClientDisconnectResponse : ScatsResponse
    {
        public override MessageType MessageType { get { return MessageType.RegisterServer; } }

        public ushort ClientId { get; set; }

        protected override void Parse(byte[] response)
        {
            //Skip message type, phase no, and status 4 bytes
            var startIndex = CountSkippedBytes;
            ClientId = response.ByteToUshort(startIndex, out startIndex);
        }
    }
}
