/*
 * Builds a date and time request, which has no body and nothing to validate, so both overrides
 * return null.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class DateTimeRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.DateTime;

        protected override byte[] GetMessageBody()
        {
            return null;
        }

        protected override string ValidationError()
        {
            return null;
        }
    }
}
