namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Response to upload/download action lists
    /// </summary>
    public enum ActionListResponseStatus
    {
        /// <summary>
        /// Success is 0, and each error takes the next integer in order.
        /// </summary>
        Success, RegionOrSiteNotFound, InvalidActionListNumber, FileReadError,
        ActionListNumberNotFound, CommandErrorInActionList
    }
}
