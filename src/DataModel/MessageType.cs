/*
 * Message type codes that identify each protocol message; the numbering has gaps, for example
 * nothing between 5 and 9, and a number that matches no member still casts to this enum as an
 * unnamed value, so an incoming code needs checking before use.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum MessageType
    {
        WatchDog = 0,
        EventLog = 1,
        RegionDetails = 2,
        DateTime = 3,
        ControllerDetails = 4,
        ExtendedControllerDetails = 5,
        ActionList = 9,
        GreenWindow = 10,
        File = 11,
        Alarm = 12,
        RampMetering = 13,
        Congestion = 14,
        RoutePreEmption = 15,
        Antts = 16,
        IncidentPlan = 17,
        SiteGraphics = 20,
        SiteLayout = 21,
        ExtendedRegionDetails = 22,
        Dwell = 30,
        LocksAndTrims = 31,
        SiteStatus = 32,
        StrategicMonitor = 33,
        DetectorCount = 35,
        SystemAndSiteNotes = 37,
        DatabaseQuery = 40,
        SubsystemStatus = 55,
        LicenceValidation = 100,
        UserLogOn = 101,
        RegisterServer = 150,
        /// <summary>
        /// Error uses 255, the largest value a single unsigned byte can hold.
        /// </summary>
        Error = 255
    }
}
