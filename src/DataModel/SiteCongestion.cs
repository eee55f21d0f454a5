namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Congestion details of site.
    /// </summary>
    public class SiteCongestion
    {
        /// <summary>
        /// Gets or sets 16 bit integer identifier for the site.
        /// </summary>
        public ushort SiteId { get; set; }

        /// <summary>
        /// Gets or sets values describing the congestion of the site.
        /// </summary>
        public SiteCongestionIndex SiteCongestionIndex { get; set; }
    }
}
