/*
 * Controller status codes with explicit values: 129, 130 and 144 for the error cases, and 255 for
 * Success.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Controller status
    /// </summary>
    public enum ControllerStatus
    {
        SiteNotFound = 129, ControllerCommunicationsError = 130, InvalidPageNumber = 144,
        Success = 255
    }
}
