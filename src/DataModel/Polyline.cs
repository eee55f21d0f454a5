namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Railway Line
    /// </summary>
    public class Polyline
    {
        /// <summary>
        /// Gets or sets list of points
        /// </summary>
        public List<int> Points { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Polyline"/> class
        /// </summary>
        public Polyline()
        {
            // Created empty so points can be appended without a null check.
            this.Points = new List<int>();
        }
    }
}
