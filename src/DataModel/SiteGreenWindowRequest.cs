/*
 * Describes a request for a green window at one site: when it starts, how long it lasts, and which
 * phases need it.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    public class SiteGreenWindowRequest
    {
        /// <summary>
        /// Upper bound meant for StartTime. Nothing in this class enforces it.
        /// </summary>
        public const ushort MaxStartTime = 3599;

        public SiteGreenWindowRequest()
        {
            PhasesRequiringGreenWindow = new List<PhaseBitmask>();
        }

        public ushort SiteId { get; set; }

        public ushort StartTime { get; set; }

        public bool ImmediateIntroduction { get; set; }

        public ushort Duration { get; set; }

        /// <summary>
        /// Created empty in the constructor and get-only, so it is never null. Callers add phase
        /// bitmasks to it.
        /// </summary>
        public List<PhaseBitmask> PhasesRequiringGreenWindow { get; }
    }
}
