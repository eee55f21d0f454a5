using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class SubsystemStatusRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.SubsystemStatus;

        /// <summary>
        /// Bit 0 stands for region 1, so region 1 is requested by default.
        /// </summary>
        public UInt64 regionBitmask = 0b_00000001;

        // Flags according to the parsed bits of flags member 
        public bool LockTrimFlag { get { return (flags & 0b_0000_0001) != 0; } set
        {
            const byte mask = 0b_0000_0001;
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

        private byte flags;

        public void SetRegions(Dictionary<int, string> dictRegions)
        {
            // The regions given replace the default region 1.
            if (dictRegions.Count > 0)
                regionBitmask = 0;
            // Region numbers are 1-based: key 1 sets bit 0 and key 64 sets bit 63. C# masks a
            // ulong shift count to 6 bits, so keys outside 1..64 wrap onto some other bit.
            foreach (var key in dictRegions.Keys)
            {
                regionBitmask |= (ulong)1 << (key-1);
            }
        }

        protected override byte[] GetMessageBody()
        {            
            // This scans down from the top byte to find the highest nonzero byte, so leading zero
            // bytes are not sent.
            int last = 7;
            // Bitmasks of region numbers
            // Count and set bits of bitmask up to 1st nonzero
            for (; last >= 0; last--)
            {
                // If the mask is 0, no byte matches and the loop ends with last = -1. That becomes
                // 0 below, so the body is just the flags byte and a count of 0.
                if ((regionBitmask >> last * 8) != 0) // relying on loop  out of range last == -1
                {
                    break;
                }
            }
            last++;
            // For example, mask 0x0105 stops at last = 1, which gives 2 bitmask bytes and a body
            // length of 4.
            int length = 2 + last;   // Message includes the flags byte, the byte count and up to 8 bytes of region bits

            // create length-sized array
            var body = new byte[length];
            body[0] = flags;
            body[1] = (byte)last;  // number of bitmask bytes
            for (int j = 0; j < last; j++)   // fill in bytes from lo to hi
            {
                // The bytes are written least significant first, so 0x0105 goes out as 05 01.
                body[j + 2] = (byte)(regionBitmask >> j * 8);
            }
            return body;
        }


        protected override string ValidationError() => null;
    }
}
