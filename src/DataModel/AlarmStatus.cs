namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Alarm Status
    /// </summary>
    public enum AlarmStatus
    {
        /// <summary>
        /// Off is 0, so a default value reads as off.
        /// </summary>
        Off,
        On
    }
}
