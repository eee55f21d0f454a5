/*
 * Offset choice for a link plan: adaptive (0), low (1) or high (2).
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum LinkPlanOffsetSelection
    {
        ADAPTIVE = 0,
        LOW = 1,
        HIGH = 2
    }
}
