namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Zflags are 16 bit flags that are used for debugging purpose. The server does not process them.
    /// </summary>
    public class SiteFlagsContent
    {
        /// <summary>
        /// Maximum count of Extra Special Facility Flag
        /// </summary>
        public const int MaxExtraSpecialFacilityFlags = 16;

        /// <summary>
        /// Maximum count of Miscellaneous Status Flag
        /// </summary>
        public const int MaxMiscellaneousStatusFlags = 16;

        /// <summary>
        /// Maximum count of Remote Special Facility Flag
        /// </summary>
        public const int MaxRemoteSpecialFacilityFlags = 16;

        /// <summary>
        /// Gets additional details of special facility flag in mask form
        /// </summary>
        public IDictionary<int, bool> ExtraSpecialFacilityFlags { get; } = new Dictionary<int, bool>();

        /// <summary>
        /// Gets or sets details of ZFlags.
        /// </summary>
        public IDictionary<Zflag, bool> ZFlags { get; set; } = new Dictionary<Zflag, bool>();

        /// <summary>
        /// Gets miscellaneous status flag in mask form as needed by HUB
        /// </summary>
        public IDictionary<int, bool> MiscellaneousStatusFlags { get; } = new Dictionary<int, bool>();

        /// <summary>
        /// Gets remote special facility flag in mask form
        /// </summary>
        public IDictionary<int, bool> RemoteSpecialFacilityFlags { get; } = new Dictionary<int, bool>();
    }
}
