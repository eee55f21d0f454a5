/*
 * Builds the binary body of a green window request and checks its fields before sending. The body
 * is one priority byte and a 2-byte request id, then one 7-byte record per site: site number,
 * start time, duration and a phase mask byte. ValidationError returns the first failing check as
 * text, or null when all of them pass.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class GreenWindowRequest : ScatsRequest
    {
        /// <summary>
        /// Upper bound for the priority range check. It also keeps the byte cast in GetMessageBody
        /// from losing bits.
        /// </summary>
        private const ushort MaxPriority = 8;

        public override MessageType MessageType => MessageType.GreenWindow;

        public ushort Priority { get; set; }
        public ushort RequestId { get; set; }
        public List<SiteGreenWindowRequest> SiteList { get; } = new List<SiteGreenWindowRequest>();

        protected override byte[] GetMessageBody()
        {
            var bytes = new List<byte> { (byte)Priority }; // 1 byte PRIORITY
            bytes.AddRange(ScatsUtils.UshortToWordBytes(RequestId));
            foreach (var site in SiteList)
            {
                bytes.AddRange(ScatsUtils.UshortToWordBytes(site.SiteId)); // 2 bytes SITENO
                // ImmediateIntroduction replaces StartTime with 65535. That is the one value above
                // 3599 that SiteListValidation accepts.
                var startTime = site.ImmediateIntroduction ? ushort.MaxValue : site.StartTime;
                bytes.AddRange(ScatsUtils.UshortToWordBytes(startTime)); // 2 bytes START TIME
                bytes.AddRange(ScatsUtils.UshortToWordBytes(site.Duration)); // 2 bytes DURATION
                ushort phaseBitMask = 0;
                foreach (var phase in site.PhasesRequiringGreenWindow)
                {
                    // Each phase value is ORed in, so phases with values 1 and 4 give a mask of 5.
                    // Only the low 8 bits survive the byte cast below.
                    phaseBitMask |= (ushort)phase;
                }
                bytes.Add((byte)phaseBitMask); // 1 byte Phase bit mask
            }
            return bytes.ToArray();
        }

        protected override string ValidationError()
        {
            return ScatsValidation.RangeValuesValidation(Priority, 0, MaxPriority, nameof(Priority))
                   ?? ScatsValidation.NotNullOrEmptyValidation(SiteList, nameof(SiteList))
                   ?? SiteListValidation();
        }

        private string SiteListValidation()
        {
            foreach (var site in SiteList)
            {
                // StartTime is checked even when ImmediateIntroduction is set, so such a site
                // still needs a value of 0-3599 or 65535 here.
                if ((site.StartTime > 3599) && (site.StartTime != 65535))
                {
                    return "StartTime \"" + site.StartTime + "\" for site \"" + site.SiteId + "\" not valid (0-" + 3599 + ")";
                }

                // An empty list would send a zero phase mask.
                if (site.PhasesRequiringGreenWindow.Count == 0)
                {
                    return "PhasesRequiringGreenWindow not set for site \"" + site.SiteId + "\"";
                }
            }

            return null;
        }
    }
}
