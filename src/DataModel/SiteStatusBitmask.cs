/*
 * Bits of the 16-bit site status word; PlannedLampStatus and StoredLinkMode each span two bits, so
 * they must be masked and shifted rather than tested as single flags.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    [Flags]
    public enum SiteStatusBitmask : ushort
    {
        SiOrDaAlarm = 1,
        FyOrBoAlarm = 2,
        WarningAlarm = 4,
        MajorAlarm = 8,
        HurryCallOrPoliceMode = 0b_0000_0000_0001_0000,
        Fallback = 0b_0000_0000_0010_0000,
        CycleLength_LinkMode_LinkPlan_OffsetPlan_SplitPlan_SubsystemPlanLock = 64,
        Dwell = 0b_0000_0000_1000_0000,
        AlarmDetailsIncluded = 0b_0000_0001_0000_0000,
        /// <summary>
        /// Bits 11 and 12; (status &amp; 6144) &gt;&gt; 11 gives a value from 0 to 3.
        /// </summary>
        PlannedLampStatus = 0b_0001_1000_0000_0000,
        Congested = 0b_0010_0000_0000_0000,        
        /// <summary>
        /// Bits 14 and 15; (status &amp; 0xC000) &gt;&gt; 14 gives 0 to 3, the range of
        /// StoredLinkMode.
        /// </summary>
        StoredLinkMode = 0b_1100_0000_0000_0000
    }
}
