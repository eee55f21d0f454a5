namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Details of arm.
    /// </summary>
    public class ArmDetails
    {
        /// <summary>
        /// Gets or sets arm number.
        /// </summary>
        public int ArmNumber { get; set; }

        /// <summary>
        /// Gets or sets index number of street name in configuration.
        /// </summary>
        public int StreetNameIndex { get; set; }

        /// <summary>
        /// Gets or sets angle of the arm in degrees.
        /// </summary>
        public int AngleOfArm { get; set; }

        /// <summary>
        /// Gets or sets offset of the lane lines from intersection in meters. A negative number represents an offset towards the end of the arm.
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets indicates number of additional lanes configured at the end of arm.
        /// </summary>
        public int LaneConfiguration { get; set; }

        /// <summary>
        /// Gets or sets pedestrian movements possible across this arm.
        /// </summary>
        public string PedestrianType { get; set; }

        /// <summary>
        /// Gets or sets median in between the lanes across the arm.
        /// </summary>
        public string MedianType { get; set; }

        /// <summary>
        /// Gets or sets Lane break exist across the arm.
        /// </summary>
        public string Break { get; set; }

        /// <summary>
        /// Gets or sets side 1 - Number of far lanes (lanes in opposite direction).
        /// </summary>
        public int Side1 { get; set; }

        /// <summary>
        /// Gets or sets side 2 - Number of near lanes (lane in same direction).
        /// </summary>
        public int Side2 { get; set; }

        /// <summary>
        /// Gets or sets number of entry lanes.
        /// </summary>
        public int Entry { get; set; }

        /// <summary>
        /// Gets or sets number of exit lanes.
        /// </summary>
        public int Exit { get; set; }

        /// <summary>
        /// Gets or sets exit on arm identifier.
        /// </summary>
        public int ExitArm { get; set; }

        /// <summary>
        /// Gets or sets slip lane for pedestrian crossing location result.
        /// </summary>
        public string SlipLanePedestrianCrossing { get; set; }

        /// <summary>
        /// Gets or sets position of pedestrian crossing in meters.
        /// </summary>
        public int PedestrianCrossingPosition { get; set; }

        /// <summary>
        /// Gets or sets lane facing the intersection.
        /// </summary>
        public List<LaneDirections> LaneDirectionsList { get; set; }

        /// <summary>
        /// Gets or sets nExt intersection located along the arm in meters.
        /// </summary>
        public int NextIntersectionAlongArm { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArmDetails"/> class.
        /// </summary>
        public ArmDetails()
        {
            // The list is created up front so callers can add lane entries without a null check; a
            // deserializer or setter can still replace it.
            this.LaneDirectionsList = new List<LaneDirections>();
        }
    }
}
