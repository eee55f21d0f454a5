/*
 * One bit per phase letter, so phase C is 4 and A together with C is 5.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum PhaseBitmask
    {
        A = 0b0000001,
        B = 0b0000010,
        C = 0b0000100,
        D = 0b0001000,
        E = 0b0010000,
        F = 0b0100000,
        G = 0b1000000
    }
}
