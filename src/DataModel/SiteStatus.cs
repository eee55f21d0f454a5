/*
 * Flattens a site's alarm and mode flags into booleans, together with detail objects for alarms,
 * planned lamp status and stored link mode.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public class SiteStatus
    {
        public bool SiOrDaAlarm { get; set; }

        public bool FyOrBoAlarm { get; set; }

        public bool WarningAlarm { get; set; }

        public bool MajorAlarm { get; set; }

        public bool HurryCallOrPoliceMode { get; set; }

        public bool Fallback { get; set; }

        /// <summary>
        /// One flag covers the whole group of lock conditions in its name, so it cannot tell which
        /// of them is active.
        /// </summary>
        public bool CycleLength_LinkMode_LinkPlan_OffsetPlan_SplitPlan_SubsystemPlanLock { get; set; }

        public bool Dwell { get; set; }

        /// <summary>
        /// There is no constructor, so this stays null until it is assigned.
        /// </summary>
        public SiteAlarmDetails AlarmDetails { get; set; }

        public PlannedLampStatusType PlannedLampStatus { get; set; }

        public bool Congested { get; set; }

        public StoredLinkMode StoredLinkMode { get; set; }
    }
}
