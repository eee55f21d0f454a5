namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Details of Route Pre-Emption Site.
    /// </summary>
    public class RoutePreEmptionSite
    {
        /// <summary>
        /// Gets or sets site Id.
        /// </summary>
        public ushort SiteId { get; set; }

        /// <summary>
        /// Gets or sets preferred dwell phase.
        /// </summary>
        public Phase PreferredDwellPhase { get; set; }

        /// <summary>
        /// Gets alternate Dwell Phases.
        /// </summary>
        public List<PhaseBitmask> AlternateDwellPhases { get; }

        /// <summary>
        /// Gets or sets current Phase.
        /// </summary>
        public Phase CurrentPhase { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether processed site start.
        /// </summary>
        public bool StartProcessed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether site has started.
        /// </summary>
        public bool Started { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether route pre-emption completed but site still verifying conditions for dwelling.
        /// </summary>
        public bool Finished { get; set; }

        /// <summary>
        /// Gets or sets region Number.
        /// </summary>
        public ushort RegionNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Extended Stretch Feature is enabled at a site.
        /// </summary>
        public bool XsfEnabled { get; set; }

        /// <summary>
        /// Gets or sets Extended Stretch Feature status.
        /// </summary>
        public XsfStatus XsfStatus { get; set; }

        /// <summary>
        /// Gets or sets Delay.
        /// </summary>
        public int Delay { get; set; }

        /// <summary>
        /// Gets or sets Dwell Duration.
        /// </summary>
        public ushort DwellDuration { get; set; }

        /// <summary>
        /// Gets or sets elapsed Phase Time.
        /// </summary>
        public ushort ElapsedPhaseTime { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutePreEmptionSite"/> class.
        /// </summary>
        public RoutePreEmptionSite()
        {
            // This list has no setter, so it is created here, is never null and is filled in
            // place.
            this.AlternateDwellPhases = new List<PhaseBitmask>();
        }
    }
}
