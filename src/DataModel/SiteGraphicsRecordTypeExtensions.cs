/*
 * Turns a site graphics record type into a new, empty record object of the matching class. A
 * parser can then create the record first and fill its fields afterwards.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;

    public static class SiteGraphicsRecordTypeExtensions
    {
        /// <summary>
        /// Each call builds a fresh instance, so callers never share a record. There are nine
        /// mapped types, and each has its own record class.
        /// </summary>
        public static SiteGraphicsRecord NewRecord(this SiteGraphicsRecordType type)
        {
            switch (type)
            {
                case SiteGraphicsRecordType.Location:
                    return new SiteGraphicsLocationRecord();

                case SiteGraphicsRecordType.Coordinates:
                    return new SiteGraphicsCoordinatesRecord();

                case SiteGraphicsRecordType.Arm:
                    return new SiteGraphicsArmRecord();

                case SiteGraphicsRecordType.SignalGroup:
                    return new SiteGraphicsSignalGroupRecord();

                case SiteGraphicsRecordType.Phase:
                    return new SiteGraphicsPhaseRecord();

                case SiteGraphicsRecordType.Street:
                    return new SiteGraphicsStreetRecord();

                case SiteGraphicsRecordType.Detector:
                    return new SiteGraphicsDetectorRecord();

                case SiteGraphicsRecordType.DetectorFeeder:
                    return new SiteGraphicsDetectorFeederRecord();

                case SiteGraphicsRecordType.RailwayLine:
                    return new SiteGraphicsRailwayLineRecord();

                // Any enum value not listed above, including an undefined numeric value, gives
                // null rather than an exception. Callers must check the result before filling it.
                default:
                    return null;
            }
        }
    }
}
