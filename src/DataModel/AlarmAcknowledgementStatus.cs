namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Acknowledged status
    /// </summary>
    public enum AlarmAcknowledgementStatus
    {
        /// <summary>
        /// Acknowledged is 0, so a default value reads as acknowledged.
        /// </summary>
        Acknowledged, NotAcknowledged
    }
}
