namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Detector count type
    /// </summary>
    public enum DetectorCountType
    {
        /// <summary>
        /// MinuteCounts5 is 0 and MinuteCounts15 is 1.
        /// </summary>
        MinuteCounts5, MinuteCounts15
    }
}
