namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Loaded Route details
    /// </summary>
    public class LoadedRoute
    {
        /// <summary>
        /// Gets or sets route number
        /// </summary>
        public ushort RouteNumber { get; set; }

        /// <summary>
        /// Gets or sets route status
        /// </summary>
        public RouteStatus RouteStatus { get; set; }
    }
}
