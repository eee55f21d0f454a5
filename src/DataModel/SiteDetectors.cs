namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Site Details
    /// </summary>
    public class SiteDetectors
    {
        /// <summary>
        /// Gets or sets the Site id
        /// </summary>
        public ushort SiteId { get; set; }

        /// <summary>
        /// Gets or sets detector count received from site for all detectors
        /// </summary>
        public List<Detector> Detectors { get; set; }
    }
}
