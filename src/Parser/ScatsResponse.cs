/*
 * Base for incoming responses. MergeFrom fills an existing instance from raw bytes: it checks the
 * SCATS version, then the message framing, and only then calls the subclass Parse. Any failure
 * along the way is logged at Info level and rethrown as an ArgumentException naming the message
 * type and its numeric value.
 */
using System;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public abstract class ScatsResponse : ScatsMessage
    {
        /// <summary>
        /// The two length bytes, the type byte and one more byte come before the data that the
        /// responses built on this count read.
        /// </summary>
        protected const int CountSkippedBytes = 4;

        protected ScatsResponse()
        {
            
        }
        
        protected abstract void Parse(byte[] response);
        public void MergeFrom(byte[] response, string scatsVersion)
        {
            try
            {
                if (!ScatsUtils.ScatsVersionSupported(this, scatsVersion))
                {
                    throw new ValidationException(
                        $"SCATS version \"{scatsVersion}\" not supported for message \"{MessageType}\"");
                }

                // A null response gets its own error text because BitConverter.ToString throws on
                // null.
                if (!IsValidMessageResponse(response))
                {
                    throw new ValidationException(
                        response == null ? "response is null" : $"response={BitConverter.ToString(response)}"
                    );
                }

                Parse(response);
            }
            catch (Exception e)
            {
                Logger.Info(e.ToString());
                throw new ArgumentException($"response {MessageType} ({(int) MessageType}) not valid: {e.Message}");
            }
        }

        /// <summary>
        /// Subclasses may override this check. By default it asks ScatsUtils.IsValidMessage whether
        /// the bytes form a message of this response's type.
        /// </summary>
        protected virtual bool IsValidMessageResponse(byte[] response)
        {
            return ScatsUtils.IsValidMessage(response, MessageType);
        }
    }
}
