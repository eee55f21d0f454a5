/*
 * Three selection codes: remove (0), divorce (1) and marriage (2).
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum MarriageDivorceSelectionType
    {
        REMOVE = 0,
        DIVORCE = 1,
        MARRIAGE = 2
    }
}
