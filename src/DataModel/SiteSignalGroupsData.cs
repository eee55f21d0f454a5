/*
 * Keeps the same two status maps as SiteSignalGroupData, but its constants are named per group
 * kind. Both dictionaries are built in the constructor and cannot be replaced.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    public class SiteSignalGroupsData
    {
        /// <summary>
        /// The dictionaries do not check these counts, so callers must stay within them when adding
        /// keys.
        /// </summary>
        public const int MaxSignalGroupsVehicle = 24;
        public const int MaxSignalGroupsPedestrian = 8;

        public SiteSignalGroupsData()
        {
            VehicleSignalGroupsStatus = new Dictionary<int, SignalGroupStatus>();
            PedestrianSignalGroupsStatus = new Dictionary<int, SignalGroupStatus>();
        }

        public IDictionary<int, SignalGroupStatus> VehicleSignalGroupsStatus { get; }

        public IDictionary<int, SignalGroupStatus> PedestrianSignalGroupsStatus { get; }
    }
}
