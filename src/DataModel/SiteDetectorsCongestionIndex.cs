namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Details of SDLC congestion data available.
    /// </summary>
    public class SiteDetectorsCongestionIndex
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SiteDetectorsCongestionIndex"/> class.
        /// </summary>
        public SiteDetectorsCongestionIndex()
        {
            // Created here because the property has no setter; entries are added in place.
            this.DetectorsCongestionIndex = new List<DetectorCongestionIndex>();
        }

        /// <summary>
        /// Gets or sets 16 bit integer identifier for the site.
        /// </summary>
        public ushort SiteId { get; set; }

        /// <summary>
        /// Gets indicates whether a detector has detected some congestion.
        /// </summary>
        public List<DetectorCongestionIndex> DetectorsCongestionIndex { get; }
    }
}
