namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Event Log message type
    /// </summary>
    public enum EventLogMessageType
    {
        /// <summary>
        /// Only codes 3 and 16 are defined.
        /// </summary>
        OperatorMessage = 3, TextMessage = 16
    }
}
