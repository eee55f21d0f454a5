/*
 * Result of a site graphics request: success, or one of three failures.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SiteGraphicsResponseStatus
    {
        Success = 0,
        OutOfMemory = 1,
        BadRecordInDatabase = 2,
        CantAccessDatabase = 3
    }
}
