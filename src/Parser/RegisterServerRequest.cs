/*
 * Requests registration of four new message types, sent as one byte each in order. Each value must
 * lie in 151 to 250, or be 0.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class RegisterServerRequest : ScatsRequest
    {
        /// <summary>
        /// These bounds feed RangeAndSpecificValueValidation, which also lets 0 through as its
        /// specific value.
        /// </summary>
        private const ushort MinMessageType = 151;
        private const ushort MaxMessageType = 250;

        public override MessageType MessageType => MessageType.RegisterServer;
        public ushort NewMessageType1 { get; set; }
        public ushort NewMessageType2 { get; set; }
        public ushort NewMessageType3 { get; set; }
        public ushort NewMessageType4 { get; set; }

        protected override byte[] GetMessageBody()
        {
            // Values are cast to bytes. Validation keeps them at or below 250, so the cast loses
            // nothing.
            return new byte[]
            {
                (byte)NewMessageType1, (byte)NewMessageType2, (byte)NewMessageType3, (byte)NewMessageType4
            };
        }

        protected override string ValidationError()
        {
            // The four values are checked in order, and the first message is returned.
            return ScatsValidation.RangeAndSpecificValueValidation(NewMessageType1, MinMessageType, MaxMessageType, 0, nameof(NewMessageType1)) ??
                   ScatsValidation.RangeAndSpecificValueValidation(NewMessageType2, MinMessageType, MaxMessageType, 0, nameof(NewMessageType2)) ??
                   ScatsValidation.RangeAndSpecificValueValidation(NewMessageType3, MinMessageType, MaxMessageType, 0, nameof(NewMessageType3)) ??
                   ScatsValidation.RangeAndSpecificValueValidation(NewMessageType4, MinMessageType, MaxMessageType, 0, nameof(NewMessageType4));
        }
    }
}
