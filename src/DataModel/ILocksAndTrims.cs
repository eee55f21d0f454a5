/*
 * Lets a caller set one locks-and-trims value, chosen by type, through an untyped object argument.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.CommandParameter;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public interface ILocksAndTrims
    {
        bool SetValue(LocksAndTrimsType type, object value);
    }
}
