/*
 * Error codes numbered from 1, with UnknownMessageType as 1 and ClientNotFound as 4.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Error code
    /// </summary>
    public enum ErrorCode
    {
        UnknownMessageType = 1, UnlicensedMessageRequest, ServerNotFound, ClientNotFound
    }
}
