// Stand-in for the in-house chassis: the TCP client interface and its event arguments.
using System;
using System.Net.Sockets;

namespace Braroro.Elvovia.TC.Libs.Abstractions.TcpClient
{
    public interface ITcpClient : IDisposable
    {
        event EventHandler<ConnectionEventArgs> Connected;

        event EventHandler<ConnectionEventArgs> Disconnected;

        event EventHandler<ErrorEventArgs> SocketError;

        event EventHandler<MessageReceivedEventArgs> MessageReceived;

        bool ConnectAsync();

        bool DisconnectAsync();

        bool SendAsync(byte[] buffer);
    }

    public class ConnectionEventArgs : EventArgs
    {
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(SocketError error)
        {
            this.Error = error;
        }

        public SocketError Error { get; }
    }

    // Size is the end index of the data in Buffer (the client passes offset 0, size = bytes read).
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(byte[] buffer, long offset, long size)
        {
            this.Buffer = buffer;
            this.Offset = offset;
            this.Size = size;
        }

        public byte[] Buffer { get; }

        public long Offset { get; }

        public long Size { get; }
    }
}
