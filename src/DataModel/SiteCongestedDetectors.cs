namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Details related to site congested detectors
    /// </summary>
    public class SiteCongestedDetectors
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SiteCongestedDetectors"/> class
        /// </summary>
        public SiteCongestedDetectors()
        {
            // Created here because the property has no setter; congested detector ids are added in
            // place.
            this.DetectorsCongested = new List<ushort>();
        }

        /// <summary>
        /// Gets or sets 16 bit integer ID for the relevant site
        /// </summary>
        public ushort SiteId { get; set; }

        /// <summary>
        /// Gets details of the congestion detected for a given detector
        /// </summary>
        public List<ushort> DetectorsCongested { get; }
    }
}
