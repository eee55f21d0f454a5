/*
 * Base for outgoing requests. GetRequestMessage checks the SCATS version first, then the
 * subclass's ValidationError, and only then frames the subclass body with the message type through
 * ScatsUtils. A null or empty validation string means the request is accepted, so GetMessageBody
 * runs only after both checks pass.
 */
using System;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public abstract class ScatsRequest : ScatsMessage
    {
        protected abstract string ValidationError();

        protected abstract byte[] GetMessageBody();

        public byte[] GetRequestMessage(string scatsVersion)
        {
            try
            {
                if (!ScatsUtils.ScatsVersionSupported(this, scatsVersion))
                {
                    throw new ValidationException($"SCATS version \"{scatsVersion}\" not supported for message \"{MessageType}\"");
                }

                var validationError = ValidationError();
                if (!string.IsNullOrEmpty(validationError))
                {
                    throw new ValidationException(validationError);
                }
                
                return ScatsUtils.GetMessageBytes(MessageType, GetMessageBody());
            }
            catch (Exception e)
            {
                // Every exception, including the validation errors thrown above, is rewrapped, so
                // callers always get a ValidationException prefixed with the request's message
                // type.
                throw new ValidationException($"Request {MessageType} not valid: {e.Message}");
            }
        }
    }
}
