/*
 * Outcome of a file request: 0 for success, 1 for error.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum FileresponseStatus
    {
        Success = 0,
        Error = 1
    }
}
