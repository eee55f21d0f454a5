/*
 * Whether a source is the central manager (0) or a region (1).
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SourceType
    {
        CentralManager = 0,
        Region = 1
    }
}
