/*
 * Requests the congestion index with a body of only the CongestionIndex sub-type byte; there is
 * nothing to check, so validation always passes.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    using DataModel;
    using System;

    public class CongestionIndexRequest : ScatsRequest
    {
        /// <inheritdoc/>
        public override MessageType MessageType { get { return MessageType.Congestion; } }

        /// <inheritdoc/>
        protected override byte[] GetMessageBody()
        {
            return new byte[] { (byte)CongestionMessageType.CongestionIndex };
        }

        /// <inheritdoc/>
        protected override String ValidationError()
        {
            return null;
        }
    }
}
