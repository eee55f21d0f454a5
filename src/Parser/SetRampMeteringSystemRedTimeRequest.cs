/*
 * Builds the ramp metering request that sets red times. The body is a request-type byte and a
 * sequence number byte, then one packed ramp id and red time per ramp, in RampList order. The base
 * class runs ValidationError before the body is built.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class SetRampMeteringSystemRedTimeRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.RampMetering;

        public List<RampInfos> RampList { get; } = new List<RampInfos>();
        public ushort SequenceNumber { get; set; }

        
        // ------------------------ body ------------------------
        protected override byte[] GetMessageBody()
        {
            // Casting SequenceNumber to byte keeps only its low eight bits.
            var message = new List<byte> {(byte)RampMeteringRequestType.SetRampMeteringSystemRedTimeRequest, (byte) SequenceNumber};
            foreach (var ramp in RampList)
            {
                // The ramp number starts at bit 3 and the controller site id at bit 9, with bits 0
                // to 2 left zero. For example, ramp 2 at site 5 gives 16 | 2560 = 2576.
                var rampId = (uint)ramp.RampNumber << 3;
                rampId |= (uint)ramp.RampControllerSiteId << 9;

                message.AddRange(ScatsUtils.UintToDoubleWordBytes(rampId));
                message.AddRange(ScatsUtils.UshortToWordBytes(ramp.RedTime));
            }

            return message.ToArray();
        }

        
        // ------------------------ validation ------------------------
        protected override string ValidationError()
        {
            // check sequence number
            var sequenceNumberError = ScatsValidation.SequenceNumberValidation(SequenceNumber);
            // Checks run in order: sequence number, empty list, then red times. The first failure
            // is returned.
            if (!string.IsNullOrEmpty(sequenceNumberError))
            {
                return sequenceNumberError;
            }
            
            // check ramp list
            if (RampList.Count == 0)
            {
                return "RampList not set";
            }

            foreach (var ramp in RampList)
            {
                // Red times above 1023 are rejected, and only the first offending ramp is
                // reported.
                if (ramp.RedTime > 1023)
                {
                    return $"Ramp [RampNumber={ramp.RampNumber}, RampControllerSiteId={ramp.RampControllerSiteId}] RedTime \"{ramp.RedTime}\" not valid";
                }
            }
            
            // Null means every check passed.
            return null;
        }
    }
}
