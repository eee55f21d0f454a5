/*
 * Splits a TCP byte stream into whole frames, each spanning two bytes more than the data length
 * read at its start. Parse joins any bytes held back from the previous read with the new bytes. It
 * then cuts out every complete frame and keeps an unfinished trailing frame in remainder for the
 * next call. ResetBuffer drops those held bytes. Because remainder carries over between calls, one
 * instance serves one stream, fed in arrival order.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools
{
    public class TcpMessageParser : ITcpMessageParser
    {
        /// <summary>
        /// Bytes of an unfinished frame from the last read; null when nothing is pending.
        /// </summary>
        private byte[] remainder;

        public void ResetBuffer()
        {
            if (remainder != null)
            {
                Logger.Warn($"TCP recv buffer reset {remainder.Length} bytes");
            }

            remainder = null;
        }

        public List<byte[]> Parse(MessageReceivedEventArgs e)
        {
            var result = new List<byte[]>();
            try
            {
                // e.Size is used as an end position in e.Buffer, not a count: the bytes taken are
                // those from e.Offset up to e.Size.
                if (e.Buffer == null || e.Size <= e.Offset)
                {
                    Logger.Warn("Tcp message buffer is null");
                    return result;
                }

                Logger.Debug($"Received {e.Size} bytes from {e.Offset}: {BitConverter.ToString(e.Buffer, 0, (int)e.Size)}");

                // Example: with 3 held bytes, Offset 0 and Size 10, data gets 13 bytes, the held
                // ones first; remLen then becomes 13, the full length of data.
                var remLen = remainder == null ? 0 : remainder.Length;
                var data = new byte[remLen + e.Size - e.Offset];
                if (remLen != 0)
                {
                    Array.Copy(remainder, 0, data, 0, remLen);
                    remainder = null;
                }

                Array.Copy(e.Buffer, e.Offset, data, remLen, e.Size - e.Offset);
                remLen += (int)(e.Size - e.Offset);

                var start = 0;
                // More than two bytes must be present before a header is read; shorter tails go to
                // the check after the loop.
                while (remLen > start + 2)
                {
                    var messageSize = ScatsUtils.GetMessageDataLength(data, start);
                    // A zero or oversized length throws past the inner catch to the outer one, so
                    // the frames found so far are returned and every other byte, including the
                    // held remainder, is lost.
                    if (messageSize == 0 || messageSize > ScatsConstants.MaxMessageDataLength)
                    {
                        throw new FormatException($"Received msg, invalid length: {messageSize}");
                    }

                    try
                    {
                        var msgType = ScatsUtils.GetMessageType(data, start);
                        // An unknown type ends parsing; since more than two bytes remain, the
                        // check after the loop keeps nothing, so those bytes are dropped.
                        if (!Enum.IsDefined(typeof(MessageType), msgType))
                        {
                            Logger.Debug($"Tcp message refused: message type {msgType} not valid");
                            break;
                        }

                        // Example: remLen 11, start 6 and messageSize 8 need 16 bytes, so the 5
                        // bytes from start are kept in remainder.
                        if (remLen < start + 2 + messageSize)
                        {
                            Logger.Debug($"Tcp partial message remainder: length = {remLen - start}, messageSize = {messageSize + 2}, partial message: {BitConverter.ToString(data, start)}");
                            remainder = new byte[remLen - start];
                            Array.Copy(data, start, remainder, 0, remLen - start);
                            break;
                        }

                        // Each frame handed out keeps its two leading bytes along with its data.
                        var msg = new byte[messageSize + 2];
                        Array.Copy(data, start, msg, 0, msg.Length);
                        start += msg.Length;

                        result.Add(msg);
                    }
                    catch (Exception ex)
                    {
                        // An exception here stops parsing and the bytes from here on are
                        // discarded, like an unknown type.
                        Logger.Warn($"Tcp message not valid: {ex.Message}\nbufferData: {BitConverter.ToString(data, start)}", ex);
                        break;
                    }
                }

                // One or two bytes of the next frame's header are kept for the next read.
                if (remLen > start && remLen <= start + 2)
                {
                    remainder = new byte[remLen - start];
                    Array.Copy(data, start, remainder, 0, remLen - start);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; the caller still gets the frames cut so far.
                Logger.Log(ex);
            }

            return result;
        }
    }
}
