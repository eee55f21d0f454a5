/*
 * Builds a dwell command for one site: it sets a preferred phase, alternate phases, a duration or
 * a permanent dwell, or cancels the dwell by leaving no preferred phase. SetParameters fills the
 * properties from typed key and value pairs. GetMessageBody packs them as a sequence byte, user
 * byte, site id word, phase byte, alternate phases byte and duration word. ValidationError checks
 * the sequence number, user id and duration.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.CommandParameter;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

#pragma warning disable CA1303 // Do not pass literals as localized parameters

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class DwellRequest : ScatsRequest
    {
        /// <summary>
        /// This is the upper limit ValidationError accepts for DwellDuration, and the only larger
        /// value it allows is PermanentDwellDurationValue.
        /// </summary>
        private const ushort MaxDwellDuration = 900;
        /// <summary>
        /// This value is sent as the duration word when PermanentDwellDuration is true.
        /// </summary>
        private const ushort PermanentDwellDurationValue = 65535;

        public override MessageType MessageType => MessageType.Dwell;
        public ushort SequenceNumber { get; set; }

        public ushort UserId { get; set; }

        public ushort SiteId { get; set; }

        public Phase? PreferredDwellPhase { get; set; }

        public byte AlternateDwellPhases { get; set; }

        /// <summary>
        /// GetMessageBody packs this through a ushort cast, which keeps only the low 16 bits.
        /// ValidationError allows the range 0 to MaxDwellDuration plus the value 65535.
        /// </summary>
        public int DwellDuration { get; set; }

        public bool PermanentDwellDuration { get; set; }

        public bool NotSkipDemandPhasesWhenMovingToDwellPhase { get; set; }


        /// <summary>
        /// Pairs are applied in order, and for phase, duration and flags a later pair overwrites an
        /// earlier one. Alternate phases and no-skip only OR bits into AlternateDwellPhases, so
        /// they add up and are never cleared. A value of the wrong type throws on its cast.
        /// </summary>
        public void SetParameters(Tuple<DwellType, object>[] values)
        {
            // Active defaults to true, so the dwell is cancelled only when an ACTIVE pair sets it
            // to false.
            var active = true;
            foreach ((var key, var value) in values)
            {
                switch (key)
                {
                    case DwellType.PREFERRED_DWELL_PHASE:
                        // The name is upper-cased before parsing, so case does not matter. A
                        // string that names no Phase member makes Enum.Parse throw.
                        PreferredDwellPhase = Enum.Parse<Phase>(((string)value).ToUpper());
                        break;

                    case DwellType.ALTERNATE_DWELL_PHASE:
                        var dwellPhasesBytes = Encoding.ASCII.GetBytes((string)value);
                        foreach (var dwellPhaseByte in dwellPhasesBytes)
                        {
                            // Letters A to G map to bits 0 to 6, and other characters are ignored,
                            // so bit 7 stays for NO_SKIP. For example, "AC" sets 0b0000_0101.
                            if ('A' <= dwellPhaseByte && dwellPhaseByte <= 'G')
                            {                               
                                AlternateDwellPhases |= (byte) (1 << dwellPhaseByte - 'A');
                            }
                        }

                        break;

                    case DwellType.NO_SKIP:
                        if ((bool)value)
                        {
                            // Bit 7 carries the no-skip flag, above the phase bits 0 to 6.
                            AlternateDwellPhases |= 0b_1000_0000;
                        }
                        break;

                    case DwellType.DWELL_DURATION:
                        DwellDuration = (int)value;                        
    
                        break;

                    case DwellType.PERMANENT_DWELL_DURATION:
                        PermanentDwellDuration = (bool)value;
                        break;

                    case DwellType.ACTIVE:
                        active = (bool)value;
                        break;
                }
            }

            // This runs after the loop, so ACTIVE false clears the preferred phase whatever order
            // the pairs came in.
            if (!active)
            {
                PreferredDwellPhase = null;
            }
        }

        protected override byte[] GetMessageBody()
        {
            var result = new List<byte> {(byte) SequenceNumber, (byte) UserId};

            result.AddRange(ScatsUtils.UshortToWordBytes(SiteId));

            // With no preferred phase the phase byte is 0; otherwise the Phase value is cast
            // straight to a byte.
            result.Add(PreferredDwellPhase == null ? (byte)0 : (byte)PreferredDwellPhase.Value);

            // A cancelled dwell sends zero alternate phases and zero duration. These assignments
            // also change the properties themselves, so the object keeps the cleared values after
            // the body is built.
            if (PreferredDwellPhase == null)
            {
                AlternateDwellPhases = 0;
                DwellDuration = 0;
                PermanentDwellDuration = false;
            }
            result.Add(AlternateDwellPhases);

            // A permanent dwell overwrites DwellDuration with 65535 on the object, so any duration
            // set earlier is lost.
            if (PermanentDwellDuration)
            {
                DwellDuration = PermanentDwellDurationValue;
            }

            // For example, a duration of 300 goes out as the word 300, and a permanent dwell as
            // 65535.
            result.AddRange(ScatsUtils.UshortToWordBytes((ushort) DwellDuration));

            return result.ToArray();
        }

        protected override string ValidationError()
        {
            // The checks run in order and the first non-null message is returned; the site id and
            // phase are not checked here.
            return ScatsValidation.SequenceNumberValidation(SequenceNumber) ??
                   ScatsValidation.UserIdValidation(UserId) ??
                   ScatsValidation.RangeAndSpecificValueValidation(DwellDuration, 0, MaxDwellDuration,
                                                                   PermanentDwellDurationValue,  nameof(DwellDuration));
        }
    }
}

#pragma warning restore CA1303 // Do not pass literals as localized parameters
