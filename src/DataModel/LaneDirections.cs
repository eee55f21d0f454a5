namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Lane number and directions of the lane.
    /// </summary>
    public class LaneDirections
    {
        /// <summary>
        /// Gets or sets lane number. Lane closest to the center has index zero. Lanes on each side of the centre are then incremented for each lane until the outside lane is reached whose lane index is the number of lanes less one.
        /// </summary>
        public int LaneNumber { get; set; }

        /// <summary>
        /// Gets or sets directions of the lanes.
        /// </summary>
        public List<LaneArrow> Directions { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LaneDirections"/> class.
        /// </summary>
        public LaneDirections()
        {
            // Created empty so arrows can be added directly; a lane with no arrows keeps an empty
            // list, not null.
            this.Directions = new List<LaneArrow>();
        }
    }
}
