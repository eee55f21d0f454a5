namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Request to upload/download action lists
    /// </summary>
    public enum ActionListRequestType
    {
        /// <summary>
        /// Region is 0 and Site is 1.
        /// </summary>
        Region, Site
    }
}
