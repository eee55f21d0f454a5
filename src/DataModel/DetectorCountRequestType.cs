namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Detector count request type
    /// </summary>
    public enum DetectorCountRequestType
    {
        /// <summary>
        /// Stop is 0 and Start is 1.
        /// </summary>
        StopCollection, StartCollection
    }
}
