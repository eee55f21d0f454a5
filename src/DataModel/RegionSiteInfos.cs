namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System;

    /// <summary>
    /// Region Site information
    /// </summary>
    public class RegionSiteInfos
    {
        /// <summary>
        /// Gets or sets the SiteID of site in region
        /// </summary>
        public ushort SiteId { get; set; }

        /// <summary>
        /// Gets or sets the international special subsystem as defined by ISF subsystem in site region which in turn effects the site level settings
        /// </summary>
        public ushort SubsystemNumber { get; set; }

        /// <summary>
        /// Gets or sets the area number to which the site belongs to, This is also a global criteria which affects the site level settings
        /// </summary>
        public Nullable<ushort> AreaNumber { get; set; }
    }
}
