namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Dwell response status
    /// </summary>
    public enum DwellresponseStatus
    {
        /// <summary>
        /// Success is 0 and the errors follow in order.
        /// </summary>
        Success, NoSuchSite, InvalidPhase, InsufficientAccessLevel, InvalidDwellDuration
    }
}
