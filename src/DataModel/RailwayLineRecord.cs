namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    ///  Details of Railway Line Record
    /// </summary>
    public class RailwayLineRecord
    {
        /// <summary>
        /// Gets or sets corresponding Railway line number
        /// </summary>
        public int RailwayLineNumber { get; set; }

        /// <summary>
        /// Gets or sets list of polylines
        /// </summary>
        public List<Polyline> RailwayLines { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RailwayLineRecord"/> class
        /// </summary>
        public RailwayLineRecord()
        {
            // Created empty so polylines can be added without a null check.
            this.RailwayLines = new List<Polyline>();
        }
    }
}
