/*
 * Holds a site's Y and Z facility values and its controller mode.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public class SiteSpecialFacilities
    {
        /// <summary>
        /// Public field with no initializer, so it is false until a caller sets it.
        /// </summary>
        public bool bAssigned;

        public ushort Yplus { get; set; }

        public ushort Yminus { get; set; }

        public ushort Zplus { get; set; }

        public ushort Zminus { get; set; }

        public ControllerMode ControllerMode { get; set; }
    }
}
