/*
 * Bit values for SCATS alarm conditions, each paired with readable text through a
 * System.ComponentModel Description attribute. Each member is a distinct single bit, so several
 * alarms can share one value by OR-ing members; for example, PF | WD gives 0x0003, and testing
 * that value against WD shows that the watchdog bit is set. Some bit positions have no member.
 */
using System.ComponentModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Alarm Type
    /// </summary>
    public enum AlarmType : long
    {
        [Description("Controller power failure")]
        PF = 0x0001,
        [Description("Controller watchdog")]
        WD = 0x0002,
        [Description("Traffic signals blacked out")]
        BO = 0x0004,
        [Description("Overdue message from controller")]
        OD = 0x0008,
        [Description("Long clearance")]
        LC = 0x0010,
        [Description("Short clearance")]
        SC = 0x0020,
        [Description("Communications stopped")]
        ST = 0x0040,
        [Description("Alarms parked")]
        PK = 0x0080,
        [Description("Controller checksum error")]
        CK = 0x0100,
        [Description("Bad SCATS data")]
        BD = 0x0200,
        [Description("Detector alarm")]
        DA = 0x0400,
        [Description("Controller RAM update")]
        UD = 0x0800,
        [Description("Fallback")]
        FL = 0x1000,
        [Description("Flashing yellow")]
        FY = 0x2000,
        [Description("No carrier")]
        NC = 0x4000,
        /// <summary>
        /// Bit 0x8000 has no member, so the values jump from NC at 0x4000 to SF at 0x10000.
        /// </summary>
        [Description("Special Facility fault")]
        SF = 0x10000,
        [Description("Green Watchdog expired")]
        GW = 0x20000,
        [Description("Entry in controller fault log")]
        CF = 0x40000,
        [Description("New controller fault log entry")]
        NF = 0x80000,
        [Description("Controller received invalid message")]
        IV = 0x100000,
        [Description("Controller communications re-synchronised")]
        SY = 0x200000,
        [Description("Invalid Phase received from controller")]
        PE = 0x400000,
        [Description("Communications error")]
        CE = 0x800000,
        /// <summary>
        /// Bit 0x1000000 has no member, so IR skips one position after CE at 0x800000.
        /// </summary>
        [Description("Invalid controller RAM data")]
        IR = 0x2000000,
        [Description("Long green")]
        GT = 0x4000000,
        [Description("Lamp fault")]
        LF = 0x8000000,
        [Description("Strategic input alarm")]
        SI = 0x10000000,
        [Description("External unit alarm")]
        XU = 0x20000000,
        [Description("Inhibit alarm")]
        IH = 0x40000000,
        /// <summary>
        /// 0x80000000 is larger than int.MaxValue, which is why the enum's underlying type is long
        /// rather than the default int.
        /// </summary>
        [Description("Output interface alarm")]
        DZ = 0x80000000
    }
}
