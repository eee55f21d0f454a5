/*
 * Turns one TCP receive event into a list of byte arrays, so one event may yield several messages;
 * ResetBuffer resets the parser's buffer.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools
{
    public interface ITcpMessageParser
    {
        List<byte[]> Parse(MessageReceivedEventArgs e);

        void ResetBuffer();
    }
}
