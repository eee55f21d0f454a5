/*
 * Option bits for a site status request, combined into one 32-bit mask; for example, site status,
 * phase data and phase intervals give 1 + 4 + 1024 = 1029.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SiteStatusRequestDataOption
    {
        SendSiteStatus = 0b_00000000000000000000000000000001,
        SendPlanNumbers = 0b_00000000000000000000000000000010,
        SendPhaseData = 0b_00000000000000000000000000000100,
        SendFlagsData = 0b_00000000000000000000000000001000,
        SendSignalGroupDataAndPhaseDemands = 0b_00000000000000000000000000010000,
        SendSubsystemData = 0b_00000000000000000000000000100000,
        SendAlarmDetailsWithSiteStatus = 0b_00000000000000000000000100000000,
        SendPhaseChanges = 0b_00000000000000000000001000000000,
        SendPhaseIntervals = 0b_00000000000000000000010000000000,

        /// <summary>
        /// These two options sit at bits 14 and 15, above the data selection bits, and set how the
        /// request applies rather than which data it asks for.
        /// </summary>
        DefaultRequestOptionsAppliesToAllSitesInSystem = 0b_00000000000000000100000000000000,
        SendAllRequestedMessagesImmediately = 0b_00000000000000001000000000000000
    }
}
