/*
 * Selects one of two signal group boxes, numbered from zero.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SignalGroupBox
    {
        Box1 = 0,
        Box2 = 1
    }
}
