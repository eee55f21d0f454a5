/*
 * Plain holder pairing a numeric message type and client id with a payload whose shape the server
 * decides; it has no behaviour.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class ServerDefinedRequestsAndresponses
    {
        public ushort MessageType { get; set; }

        public ushort ClientId { get; set; }

        public object DataAsDefinedByServer { get; set; }
    }
}
