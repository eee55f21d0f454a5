namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Antts request type
    /// </summary>
    public enum AnttsRequestType
    {
        /// <summary>
        /// Stop is 0 and Start is 1.
        /// </summary>
        StopSendingAnttsData, StartSendingAnttsData
    }
}
