/*
 * Kinds of query: none (0), site list, action list or regions.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Query
{
    public enum QueryType
    {
        NoQuery = 0,
        SiteList = 1,
        ActionList = 2,
        Regions = 3
    }
}
