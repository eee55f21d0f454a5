/*
 * Maps signal group numbers to their status, with vehicle and pedestrian groups kept separately.
 * Both dictionaries are created in the constructor and are get-only, so they are never null.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System.Collections.Generic;

    public class SiteSignalGroupData
    {
        /// <summary>
        /// Limits for the vehicle and pedestrian maps. The dictionaries do not enforce them.
        /// </summary>
        public const int MaxSignalGroups = 24;
        public const int MaxWalks = 8;

        public SiteSignalGroupData()
        {
            VehicleSignalGroupsStatus = new Dictionary<int, SignalGroupStatus>();
            PedestrianSignalGroupsStatus = new Dictionary<int, SignalGroupStatus>();
        }

        public IDictionary<int, SignalGroupStatus> VehicleSignalGroupsStatus { get; }

        public IDictionary<int, SignalGroupStatus> PedestrianSignalGroupsStatus { get; }
    }
}
