/*
 * Low-level codec helpers for SCATS messages. They read and write big-endian 1-, 2- and 4-byte
 * fields, extract bit fields, pack date and time words, handle ASCII strings of fixed or
 * terminated length, frame messages and encode a password. They also build and parse the text ids
 * used as asset external ids. Readers with an out positionToIncrement return the offset just past
 * the field they read, so a parser can chain calls through a message by feeding each result into
 * the next call. A frame is a 2-byte length counting the type byte and body, then the type byte,
 * then the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools
{
    public static class ScatsUtils
    {
        /// <summary>
        /// Reads the frame length word big-endian: bytes 0x00, 0x05 give 5, which covers the type
        /// byte plus a 4-byte body.
        /// </summary>
        public static ushort GetMessageDataLength(this byte[] message, int offset=0)
        {
            return (ushort)((message[offset] << 8) | message[offset + 1]);
        }

        /// <summary>
        /// The length word covers the type byte and the body but not itself. A 3-byte body gives 00
        /// 04, the type byte, then the 3 body bytes, 6 bytes in all. A null or empty body gives a
        /// 3-byte frame with length 1.
        /// </summary>
        public static byte[] GetMessageBytes(MessageType type, byte[] messageBody = null)
        {
            const int messageTypeBytes = 1;
            ushort lenght = (ushort)(messageTypeBytes + (messageBody != null? messageBody.Length: 0));
            List<byte> bytes = new List<byte>();
            bytes.AddRange(UshortToWordBytes(lenght));
            bytes.Add((byte)type);
            if (messageBody != null && messageBody.Length > 0)
            {
                bytes.AddRange(messageBody);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// The type byte sits right after the 2-byte length word.
        /// </summary>
        public static MessageType GetMessageType(byte[] message, int offset=0)
        {
            return (MessageType)(message[offset + sizeof(ushort)]);
        }

        /// <summary>
        /// Accepts a message only if it holds at least the header, its type byte matches, and the
        /// array covers the declared length plus the 2 length bytes. A declared length of 4 needs
        /// at least 6 bytes, and longer arrays also pass. Any exception while reading yields false.
        /// </summary>
        public static bool IsValidMessage(this byte[] message, MessageType messageType)
        {
            if (message == null || message.Length < ScatsConstants.MessageHeaderLength) //min message length (2 bytes length (ushort) + 1 byte type)
            {
                return false;
            }

            try 
            {
                int messageLength = ScatsUtils.GetMessageDataLength(message);
                if (ScatsUtils.GetMessageType(message) != messageType) 
                {
                    return false;
                }
                else if (message.Length < messageLength + 2) 
                {
                    return false;
                }
            } catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a single byte as a ushort and moves the position on by one.
        /// </summary>
        public static ushort ByteToUshort(this byte[] message, int position, out int positionToIncrement)
        {
            ushort result = message[position];
            positionToIncrement = position + 1;
            return result;
        }

        public static ushort WordBytesToUshort(this byte[] message, int position)
        {
            return (ushort)WordBytesToInt(message, position);
        }

        public static ushort WordBytesToUshort(this byte[] message, int position, out int positionToIncrement)
        {
            ushort result = (ushort)WordBytesToInt(message, position);
            positionToIncrement = position + 2;

            return result;
        }

        /// <summary>
        /// Big-endian word: bytes 0x01, 0x2C give 256 + 44 = 300.
        /// </summary>
        public static int WordBytesToInt(this byte[] message, int position)
        {
            return message[position + 1] + (message[position] << 8);
        }

        public static int WordBytesToInt(this byte[] message, int position, out int positionToIncrement)
        {
            int result = WordBytesToInt(message, position);
            positionToIncrement = position + 2;
            return result;
        }

        /// <summary>
        /// Each of the two bytes carries 6 bits offset by 63, the first as the low bits and the
        /// second as the high bits. Bytes 64 and 65 give 1 | (2 &lt;&lt; 6) = 129. The position
        /// moves by 2 through the ref parameter.
        /// </summary>
        public static int SixelDecodeWord(this byte[] message, ref int position)
        {
            int result = message[position] - 63 | (message[position + 1] - 63) << 6;
            position = position + 2;
            return result;
        }

        public static byte[] UshortToWordBytes(this ushort value)
        {
            return new byte[2] { (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// Writes big-endian and returns the number of bytes written so the caller can advance its
        /// own position. The local position increments do not reach the caller.
        /// </summary>
        public static int SetBytes(byte[] message, int position, ushort value)
        {
            message[position++] = (byte)(value >> 8);
            message[position++] = (byte)value;
            return 2;
        }

        public static int SetBytes(byte[] message, int position, uint value)
        {
            message[position++] = (byte)(value >> 24);
            message[position++] = (byte)(value >> 16);
            message[position++] = (byte)(value >> 8);
            message[position++] = (byte)value;
            return 4;
        }

        /// <summary>
        /// Big-endian 4-byte read: 00 01 00 02 gives 65536 + 2 = 65538.
        /// </summary>
        public static uint DoubleWordBytesToUint(this byte[] source, int position, out int positionToIncrement)
        {
            int result = (((source[position + 3] + (((source[position + 2]) + ((source[position + 1] + (source[position] << 8)) << 8)) << 8))));
            positionToIncrement = position + 4;
            return (uint)result;
        }

        public static byte[] UintToDoubleWordBytes(this uint iValue) 
        {
            return new byte[4] { (byte)(iValue >> 24), (byte)(iValue >> 16), (byte)(iValue >> 8), (byte)iValue };
        }

        /// <summary>
        /// Folds bytesNumber bytes into a long, most significant first: 01 02 03 gives 0x010203 =
        /// 66051.
        /// </summary>
        public static long BytesToLong(this byte[] source, int position, int bytesNumber, out int positionToIncrement)
        {
            long iValue = 0;
            for (int i = position; i < position + bytesNumber; i++)
            {
                iValue <<= 8;
                iValue |= source[i];
            }
            positionToIncrement = position + bytesNumber;
            return iValue;
        }

        /// <summary>
        /// The timestamp counts seconds from the start of an hour and is placed in the current hour
        /// of dateNow unless it sits across an hour boundary. At 10:05 a value of 3300 would give
        /// 10:55, so it is moved back to 09:55. At 10:55 a value of 120 gives 10:02, which is moved
        /// forward to 11:02.
        /// </summary>
        public static DateTime GetResponseTimeFromResponseTimeStamp(ushort responseTimestamp, DateTime dateNow)
        {
            DateTime hourStart = new DateTime(dateNow.Year, dateNow.Month, dateNow.Day, dateNow.Hour, 0, 0, dateNow.Kind);
            DateTime responseTime = hourStart.AddSeconds(responseTimestamp);

            if (responseTimestamp > 3000 && dateNow.Minute < 10)
            {
                responseTime = responseTime.AddHours(-1);
                Logger.Debug($"responseTimestamp: {responseTimestamp} s, " +
                    $"SCATS host time: {dateNow.ToString("HH:mm:ss")}, " +
                    $"response hour fixed: {responseTime}");
            }
            else if (responseTimestamp < 600 && dateNow.Minute >= 50)
            {
                responseTime = responseTime.AddHours(1);
                Logger.Debug($"responseTimestamp: {responseTimestamp} s, " +
                    $"SCATS host time: {dateNow.ToString("HH:mm:ss")}, " +
                    $"response hour fixed: {responseTime}");
            }
            return responseTime;
        }

        /// <summary>
        /// Extracts bitNumber bits starting at bitStart: value 108 (binary 1101100) with bitStart 2
        /// and bitNumber 3 gives 27 &amp; 7 = 3.
        /// </summary>
        public static int BitsToInt(this int value, int bitStart, int bitNumber)
        {
            value >>= bitStart;
            int mask = (1 << bitNumber) - 1;
            return value & mask;
        }

        public static uint BitsToUint(uint value, int bitStart, int bitNumber)
        {
            value >>= bitStart;
            uint mask = ((uint)1 << bitNumber) - 1;
            return value & mask;
        }

        public static ushort BitsToUshort(this uint value, int bitStart, int bitsNumber)
        {
            return (ushort)(BitsToUint(value, bitStart, bitsNumber));
        }

        /// <summary>
        /// True when the single bit at bitStart is set.
        /// </summary>
        public static bool BitToBool(this uint value, int bitStart)
        {
            return BitsToUint(value, bitStart, 1) > 0 ? true : false;
        }

        public static bool BitToBool(this ushort value, int bitStart)
        {
            return BitToBool((uint)value, bitStart);
        }

        public static ushort BitsToUshort(this ushort value, int bitStart, int bitsNumber)
        {
            return BitsToUshort((uint)value, bitStart, bitsNumber);
        }

        /// <summary>
        /// Unpacks two big-endian words. The first holds the day in bits 0-4, the month in bits 5-8
        /// and years since 1970 in bits 9-15. The second holds halved seconds in bits 0-4, minutes
        /// in bits 5-10 and hours in bits 11-15. Seconds come back even only, so a stored 18 reads
        /// as 36. Out-of-range fields, such as a zero month, make the DateTime constructor throw.
        /// </summary>
        public static DateTime DoubleWordToDataTime(this byte[] message, int position, out int positionToIncrement, DateTimeKind kind = DateTimeKind.Utc)
        {
            ushort firstHalf = ScatsUtils.WordBytesToUshort(message, position);
            ushort secondHalf = ScatsUtils.WordBytesToUshort(message, position + 2);

            //first half
            int day = firstHalf & 31;
            int month = (firstHalf >> 5) & 15;
            int year = 1970 + ((firstHalf >> 9) & 127);

            //second half
            int second = (secondHalf & 31) * 2;
            int minutes = (secondHalf >> 5) & 63;
            int hours = (secondHalf >> 11) & 31;

            positionToIncrement = position + 4;
            return new DateTime(year, month, day, hours, minutes, second, kind);
        }

        /// <summary>
        /// Packs the layout read by DoubleWordToDataTime, with the date in the high word and the
        /// time in the low word. Odd seconds lose their lowest bit, so 37 seconds reads back as 36.
        /// The year fits only while Year - 1970 stays below 128.
        /// </summary>
        public static byte[] DataTimeToDoubleWord(DateTime dateTime)
        {
            return ScatsUtils.UintToDoubleWordBytes((uint)((dateTime.Day << 16) |
                                                         (dateTime.Month << 21) |
                                                         ((dateTime.Year - 1970) << 25) |
                                                         (dateTime.Second / 2) |
                                                         (dateTime.Minute << 5) |
                                                         (dateTime.Hour << 11)));
        }

        /// <summary>
        /// Puts the second in bits 0-5, the minute from bit 8 and the extended-tag flag in bit 15.
        /// 12 minutes 30 seconds without the flag gives (12 &lt;&lt; 8) | 30 = 3102.
        /// </summary>
        public static byte[] TimeStampToWordBytes(this DateTime timeStamp, bool extendedTagDataIncluded)
        {
            return ScatsUtils.UshortToWordBytes((ushort)(0 | timeStamp.Second |
                                                        (timeStamp.Minute << 8) |
                                                        (Convert.ToUInt16(extendedTagDataIncluded) << 15)));
        }

        /// <summary>
        /// Reads back the second and minute bits written by TimeStampToWordBytes, ignoring bit 15,
        /// and takes year, month, day and hour from Clock.Now. The result has DateTimeKind
        /// Unspecified, and a second or minute value above 59 makes the constructor throw.
        /// </summary>
        public static DateTime WordBytesToTimeStamp(this byte[] message, int position, out int positionToIncrement)
        {
            ushort halfWord = ScatsUtils.WordBytesToUshort(message, position, out positionToIncrement);
            ushort seconds = ScatsUtils.BitsToUshort(halfWord, 0, 6);
            ushort minutes = ScatsUtils.BitsToUshort(halfWord, 8, 6);

            DateTime now = Clock.Now;

            return new DateTime(now.Year, now.Month, now.Day, now.Hour, minutes, seconds);
        }

        /// <summary>
        /// Overwrites message bytes starting at position; the array must be long enough to hold all
        /// of changes.
        /// </summary>
        public static void SetBytesInMessage(byte[] message, byte[] changes, int position)
        {
            for (int i = 0; i < changes.Length; i++)
            {
                message[position + i] = changes[i];
            }
        }

        /// <summary>
        /// True only when every bit of the mask is set in source, not merely one of them.
        /// </summary>
        public static bool BitmaskToBool(this uint source, uint bitmask)
        {
            return (source & bitmask) == bitmask;
        }

        public static bool BitmaskToBool(this ushort source, uint bitmask)
        {
            return BitmaskToBool((uint)source, bitmask);
        }

        public static byte[] StringToBytes(this string str)
        {
            return Encoding.ASCII.GetBytes(str);
        }

        /// <summary>
        /// Fixed-width field: copies at most bytesNum characters and pads with zero bytes, so "AB"
        /// with width 4 gives 41 42 00 00. Longer text is cut, and ASCII encoding turns characters
        /// outside ASCII into '?'.
        /// </summary>
        public static byte[] StringToBytes(this string str, ushort bytesNum)
        {
            byte[] bytes = new byte[bytesNum];
            for (int i = 0; i < bytesNum; i++)
            {
                bytes[i] = i < str.Length ? Encoding.ASCII.GetBytes(str.Substring(i, 1))[0] : (byte)0;
            }
            return bytes;
        }

        /// <summary>
        /// Appends a single NUL terminator after the ASCII bytes.
        /// </summary>
        public static byte[] StringToBytesWithZeroEnding(string str)
        {
            List<byte> strBytes = new List<byte>(Encoding.ASCII.GetBytes(str));
            strBytes.Add(0x00);
            return strBytes.ToArray();
        }

        /// <summary>
        /// Reads a fixed-width field whose text stops at the first zero byte, while the position
        /// still moves past the whole field. An 8-byte field holding "ABC" followed by zeros yields
        /// "ABC" and position + 8.
        /// </summary>
        public static string BytesToStringWithTrailingZero(this byte[] message, int position, int numBytes, out int positionToIncrement)
        {
            int bytesIndex = 0;

            for (; bytesIndex < numBytes; bytesIndex++)
            {
                if (message[position + bytesIndex] == 0)
                {
                    break;
                }
            }

            positionToIncrement = position + numBytes;
            return Encoding.ASCII.GetString(message, position, bytesIndex);
        }

        /// <summary>
        /// Scans for the terminator value and moves the position one past it. When no terminator is
        /// found, the rest of the array is returned and the position ends one beyond the array
        /// length.
        /// </summary>
        public static string BytesToStringWithCharEnding(this byte[] message, int position, int endAsciiValue, out int positionToIncrement)
        {
            int currentPosition = position;
            int bytesEnd = message.Length;
            for (; currentPosition < bytesEnd; currentPosition++)
            {
                if (message[currentPosition] == endAsciiValue)
                {
                    break;
                }
            }

            positionToIncrement = currentPosition + 1;
            return Encoding.ASCII.GetString(message, position, currentPosition - position);
        }

        public static string BytesToStringWithZeroEnding(byte[] message, int position, out int positionToIncrement)
        {
            return BytesToStringWithCharEnding(message, position, 0x00, out positionToIncrement);
        }

        public static byte BoolToByte(bool boolean)
        {
            return Convert.ToByte(boolean);
        }

        /// <summary>
        /// The word packs three fields in bits 0-5, 6-11 and 12-15, printed low field first. 0x1083
        /// gives 3, 2 and 1, so the result is "3.2.1".
        /// </summary>
        public static string WordBytesToVersionString(byte[] message, int position, out int positionToIncrement)
        {
            ushort wordBytes = ScatsUtils.WordBytesToUshort(message, position);

            ushort opRelease = (ushort)(0x003F & wordBytes);
            ushort soprLevel = (ushort)((0x0FC0 & wordBytes) >> 6);
            ushort version = (ushort)((0xF000 & wordBytes) >> 12);

            positionToIncrement = position + 2;
            return opRelease.ToString() + "." + soprLevel.ToString() + "." + version.ToString();
        }

        /// <summary>
        /// Reads four bytes as dotted decimal octets, first byte first.
        /// </summary>
        public static string DoubleWordBytesToIpAddress(byte[] message, int position, out int positionToIncrement)
        {
            string result = "";
            for (int i = position; i < position + 4; i++)
            {
                // A zero first octet gives an empty text; other zero octets are kept. The position
                // still advances 4.
                if (message[position] == 0)
                {
                    break;
                }
                result += (i == position ? "" : ".") + message[i];
            }

            positionToIncrement = position + 4;
            return result;
        }

        /// <summary>
        /// Copies a slice of the message; Array.Copy throws if position + numBytes runs past the
        /// array end.
        /// </summary>
        public static byte[] GetBytes(this byte[] message, int position, int numBytes, out int positionToIncrement)
        {
            byte[] bytes = new byte[numBytes];
            Array.Copy(message, position, bytes, 0, numBytes);

            positionToIncrement = position + numBytes;
            return bytes;
        }

        /// <summary>
        /// Keeps only the low byte of each value, so 300 becomes 44.
        /// </summary>
        public static byte[] ListUshortToBytes(List<ushort> values)
        {
            List<byte> bytes = new List<byte>();
            foreach (ushort value in values)
            {
                bytes.Add((byte)value);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Encodes the password into a fixed 30-byte block keyed by the licence username. Each step
        /// takes the next password byte, or 0 once the password runs out, so passwords longer than
        /// 30 bytes are cut.
        /// </summary>
        public static byte[] EncryptPassword(string password, string LicenceUsername)
        {
            int i;
            int licenceUsernameIndex = 0, passwordIndex = 0;
            byte[] result = new byte[30];

            byte[] licenseUsernameBytes = Encoding.ASCII.GetBytes(LicenceUsername);

            byte[] passwordBytes = Encoding.ASCII.GetBytes(password);

            for (i = 0; i < 30; i++)
            {
                //get next byte from password and increment pointer, if run out of password replace with NUL
                uint c = 0; //NUL
                if (passwordIndex != passwordBytes.Length)
                {
                    c = (uint)passwordBytes[passwordIndex++];
                }

                // The mask is the complement of the current username byte. The loop below rotates
                // the low 8 bits of c left once per set bit in this mask: the carry into bit 8 is
                // added back at bit 0, and higher leftovers are dropped by the byte cast. c is
                // then XORed with the mask. A mask with 3 set bits turns 0x81 into 0x0C.
                byte passwordCommonBytes = (byte)~licenseUsernameBytes[licenceUsernameIndex++];

                //pad username by wrapping at end
                if (licenceUsernameIndex == licenseUsernameBytes.Length || licenseUsernameBytes[licenceUsernameIndex] == '\\')
                {
                    // The index wraps to 0 at the end of the username or when the next character
                    // is a backslash. The key therefore repeats over all 30 bytes, and text from a
                    // backslash on (past the first character) is never used.
                    licenceUsernameIndex = 0;
                }

                //generate lockbits by XORing a byte with successively shifted powers of 2
                for (int lockingBit = 1; lockingBit <= 128; lockingBit <<= 1)
                {
                    //is that bit set
                    if ((passwordCommonBytes & lockingBit) != 0)
                    {
                        //shift it in
                        c <<= 1;
                        //did it overflow
                        if ((c & 0x100) != 0)
                        {
                            //wraparound
                            c++;
                        }
                    }
                }

                //XOR with mask byte
                c ^= passwordCommonBytes;

                //XOR with previous byte (except for first one)
                if (i != 0)
                {
                    // Chains each byte to the one before it, so an early character affects every
                    // later byte. Byte 0 is skipped here and is XORed with byte 29 after the loop,
                    // once i has reached 30.
                    c ^= result[i - 1];
                }

                result[i] = (byte)c;
            }
            //handle first byte last
            result[0] ^= result[i - 1];
            return result;
        }

        /// <summary>
        /// Compares dotted version strings numerically per component through System.Version, so
        /// "2.9.1" ranks below "2.10". A malformed string makes the Version constructor throw.
        /// </summary>
        public static bool ScatsVersionSupported(ScatsMessage message, string scatsVersion)
        {
            return new Version(scatsVersion).CompareTo(new Version(message.MinScatsVersionSuppported)) >= 0;
        }

        public static string GetSiteExternalId(int siteId)
        {
            return $"site-{siteId}";
        }

        public static string GetDetectorExternalId(int siteId, int detectorNumber)
        {
            return $"trafficdetector-{siteId}-{detectorNumber}";
        }

        /// <summary>
        /// The phase is written as its numeric enum value, not its name.
        /// </summary>
        public static string GetPhaseExternalId(int siteId, Phase phase)
        {
            return $"stage-{siteId}-{(int)phase}";
        }

        /// <summary>
        /// Reverses GetSiteExternalId by removing every "site-" and parsing the rest, so "site-12"
        /// gives 12. A non-numeric rest throws FormatException, which the CommandMessageParser
        /// methods catch.
        /// </summary>
        public static ushort GetSiteIdFromExternalId(string siteExternalId)
        {
            return (ushort)int.Parse(siteExternalId.Replace("site-", ""));
        }

        public static string GetSignalGroupExternalId(SignalGroupType type, int siteId, int signalGroupNumber)
        {
            return $"signalgroup-{type.ToString().ToLower()}-{siteId}-{signalGroupNumber}";
        }

        /// <summary>
        /// Binary text zero-padded to 8, 16 or 32 characters, most significant bit first: 5 gives
        /// "00000101".
        /// </summary>
        public static string ByteToBitString(byte value)
        {
            return Convert.ToString(value, 2).PadLeft(8, '0');
        }

        public static string WordToBitString(ushort value)
        {
            return Convert.ToString(value, 2).PadLeft(16, '0');
        }

        public static string IntegerToBitString(uint value)
        {
            return Convert.ToString(value, 2).PadLeft(32, '0');
        }

        /// <summary>
        /// Reads one value from a line of key=value pairs separated by '!'. A key at the very start
        /// matches without a leading '!'; elsewhere it must follow a '!'. The value runs to the
        /// next '!' or the end of the line, so for "A=1!B=22" the key "B" gives "22". value is left
        /// untouched when the key is absent.
        /// </summary>
        public static bool ReadParamText(string line, string key, ref string value)
        {
            int startIndex;
            bool success = false;
            key += "=";
            if (line.StartsWith(key))
            {
                startIndex = 0;
            }
            else
            {
                key = "!" + key;
                startIndex = line.IndexOf(key);
            }
            if (startIndex != -1)
            {
                startIndex += key.Length;
                int endIndex = line.IndexOf("!", startIndex);
                if (endIndex == -1)
                {
                    endIndex = line.Length;
                }
                value = line.Substring(startIndex, endIndex - startIndex);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Returns false and leaves value unchanged when the key is absent. When the key is present
        /// but its text is not a number, int.TryParse sets value to 0 and false is returned.
        /// </summary>
        public static bool ReadParamInt(string line, string key, ref int value)
        {
            string sValue = "";
            return ReadParamText(line, key, ref sValue) && int.TryParse(sValue, out value);
        }
    }
}
