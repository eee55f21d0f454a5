/*
 * Six Z flags, each a single bit, from Z1 = 1 to Z6 = 32.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum Zflag
    {
        Z1 = 1,
        Z2 = 2,
        Z3 = 4,
        Z4 = 8,
        Z5 = 16,
        Z6 = 32
    }
}
