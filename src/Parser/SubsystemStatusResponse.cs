/*
 * Decodes a subsystem status response inside its constructor. The byte at offset 3 selects the
 * subtype. Ack carries flags and four region bitmasks, each sent as a count byte and then that
 * many bytes from low to high, and is logged at Info. Data carries flags, an optional timestamp,
 * region, subsystem, critical site, skipped diagnostics and the active plan. Any other subtype
 * only logs a warning and leaves the fields at their defaults. The flag properties each read or
 * write one bit of the private flags byte.
 */
using System;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class SubsystemStatusResponse : ScatsResponse
    {
        /// <summary>
        /// These values are compared against the raw subtype byte read from the message.
        /// </summary>
        public enum SubType
        {
            Ack = 1,
            Data = 2
        }

        public override MessageType MessageType => MessageType.SubsystemStatus;

        public SubType subtype;
        public UInt64 supportedRegionsBitmask;
        public UInt64 offlineRegionsBitmask;
        public UInt64 unsupportedRegionsBitmask;
        public UInt64 unknownRegionsBitmask;

        public byte region;
        public byte subsystem;

        public int CriticalSite;
        public int ActiveSubsystemPlan;

        /// <summary>
        /// Holds the raw flags byte from the message: bit 0 is lock trim, bit 1 is timestamp and
        /// bit 2 is site.
        /// </summary>
        private byte flags;
        // Flags according to the parsed bits of flags member 
        public bool LockTrimFlag { get { return (flags & 0b_0000_0001) != 0; } set
        {
            const byte mask = 0b_0000_0001;
            // Clearing ANDs with the complement of the mask, narrowed to a byte in an unchecked
            // context, so the other bits are kept.
            if (value)
                flags |= mask;
            else
                flags &= unchecked((byte)~mask);
        }   }
        public bool TimeStampFlag { get { return (flags & 0b_0000_0010) != 0; } set
        {
            const byte mask = 0b_0000_0010;
            if (value)
                flags |= mask;
            else
                flags &= unchecked((byte)~mask);
        }   }
        public bool SiteFlag { get { return (flags & 0b_0000_0100) != 0; } set
        {
            const byte mask = 0b_0000_0100;
            if (value)
                flags |= mask;
            else
                flags &= unchecked((byte)~mask);
        }   }

        /// <summary>
        /// Parsing runs during construction, so every public field is filled before the object is
        /// usable. A message shorter than its count bytes imply throws IndexOutOfRangeException.
        /// </summary>
        public SubsystemStatusResponse(byte[] response)
        {
            Parse(response);
        }
        protected override void Parse(byte[] msg)
        {
            int cursor = 3;
            subtype = (SubType)msg[cursor++];            
            switch(subtype)
            {
                case SubType.Ack:
                    {
                        flags = msg[cursor++];    
                        int count = msg[cursor++];
                        for (int j = 0; j < count; j++)    // read 'count' bytes from lo to hi
                        {
                            // Example: count 2 with bytes 0x05, 0x01 gives a bitmask of 0x0105.
                            supportedRegionsBitmask |= (UInt64)msg[cursor++] << j*8;
                        }
                        count = msg[cursor++];
                        for (int j = 0; j < count; j++)    // read 'count' bytes from lo to hi
                        {
                            offlineRegionsBitmask |= (UInt64)msg[cursor++] << j*8;
                        }
                        count = msg[cursor++];
                        for (int j = 0; j < count; j++)    // read 'count' bytes from lo to hi
                        {
                            unsupportedRegionsBitmask |= (UInt64)msg[cursor++] << j*8;
                        }
                        count = msg[cursor++];
                        for (int j = 0; j < count; j++)    // read 'count' bytes from lo to hi
                        {
                            unknownRegionsBitmask |= (UInt64)msg[cursor++] << j*8;
                        }
                        // The supported mask is always logged. The other three masks are added
                        // only when they are nonzero.
                        string str = $"acknowledge regions (bitmasks): supported " + supportedRegionsBitmask.ToString("X");
                        if (offlineRegionsBitmask != 0)
                        {
                            str += ", offline " + offlineRegionsBitmask.ToString("X");
                        }
                        if (unsupportedRegionsBitmask != 0)
                        {
                            str += ", unsupported " + unsupportedRegionsBitmask.ToString("X");
                        }
                        if (unknownRegionsBitmask != 0)
                        {
                            str += ", unknown " + unknownRegionsBitmask.ToString("X");
                        }
                        Logger.Info(str);
                        break;
                    }
                case SubType.Data:
                    {
                        // The count byte is skipped without being checked.
                        cursor++;   // count, always 1
                        flags = msg[cursor++];
                        if ( TimeStampFlag ) // time stamp
                        {
                            // The timestamp value is thrown away. This call only moves the cursor
                            // past it.
                            ScatsUtils.DoubleWordBytesToUint(msg, cursor, out cursor);
                        }
                        region = msg[cursor++];
                        subsystem = msg[cursor++];
                        CriticalSite = ScatsUtils.WordBytesToInt(msg, cursor, out cursor);
                        // Nine diagnostic bytes are skipped without being read.
                        cursor += 9;    // diagnostics
                        byte aux = msg[cursor++];
                        // Keeps the low five bits, giving a range of 0 to 31. Example: 0xE7 gives
                        // 7.
                        ActiveSubsystemPlan = aux & 0b00011111;
                        Logger.Debug($"Region {region}, Subsystem {subsystem}, CriticalSite {CriticalSite}, ActiveSubsystemPlan {ActiveSubsystemPlan}");
                        break;
                    }
                default:
                    // unexpected
                    Logger.Warn($"Unexpected message subtype {(int)subtype}");
                    break;
            }
        }
    }
}
