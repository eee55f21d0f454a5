/*
 * Holds a detector feeder number together with the polylines of its feeders.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class DetectorFeeders
    {
        public int DetectorFeederNumber { get; set; }
        /// <summary>
        /// The list starts empty, so it is not null unless replaced with null.
        /// </summary>
        public List<Polyline> Feeders { get; set; } = new List<Polyline>();
    }
}
