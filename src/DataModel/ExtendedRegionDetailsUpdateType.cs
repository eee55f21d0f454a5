/*
 * Marks whether a region details message is part of a full update or updates a single region.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum ExtendedRegionDetailsUpdateType
    {
        PartOfFullUpdateFollowingByDummyEndRegionNumber = 0,
        UpdateMessageForASingleRegion = 1
    }
}
