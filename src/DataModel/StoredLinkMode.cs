/*
 * Four link modes, 0 to 3, the range a two-bit field can hold.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum StoredLinkMode
    {
        Isolated = 0,
        FlexiLink = 1,
        MasterIsolated = 2,
        MasterLink = 3
    }
}
