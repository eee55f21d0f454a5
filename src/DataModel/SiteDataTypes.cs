namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Site Details
    /// </summary>
    public class SiteDataTypes
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SiteDataTypes"/> class
        /// </summary>
        public SiteDataTypes()
        {
            // Created here because the property has no setter; requested options are added in
            // place.
            this.RequestDataOptions = new List<SiteStatusRequestDataOption>();
        }

        /// <summary>
        /// Gets or sets the Site id
        /// </summary>
        public ushort SiteId { get; set; }

        /// <summary>
        /// Gets the requested data options for the site
        /// </summary>
        public List<SiteStatusRequestDataOption> RequestDataOptions { get; }
    }
}
