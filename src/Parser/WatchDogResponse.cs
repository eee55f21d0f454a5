/*
 * Models a watchdog response: Parse reads nothing, so an instance carries only its message type.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class WatchDogResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.WatchDog;

        protected override void Parse(byte[] response)
        {
            
        }
    }
}
