/*
 * Event data for one received message: its type, when it arrived, when processing started, and its
 * raw bytes, which must not be null.
 */
using System;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    public sealed class ResponseEventArgs : EventArgs
    {
        public ResponseEventArgs(MessageType type, DateTime received, DateTime startProces, byte[] data)
        {
            Type = type;
            StartProcess = startProces;
            Received = received;
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public MessageType Type { get; }
        public DateTime Received { get; }
        public DateTime StartProcess { get; }
        public byte[] Data { get; }

        public override string ToString()
        {
            // Times are formatted as hour, minute, second and milliseconds, so the date is
            // dropped, and Data is left out.
            return $"{Type} Received {Received.ToString("HH:mm:ss.fff")}, " +
                $"StartProcess {StartProcess.ToString("HH:mm:ss.fff")}";
        }
    }
}
