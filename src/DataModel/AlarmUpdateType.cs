namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Alarm update type
    /// </summary>
    public enum AlarmUpdateType
    {
        /// <summary>
        /// FullUpdate is 0.
        /// </summary>
        FullUpdate, PartialUpdate
    }
}
