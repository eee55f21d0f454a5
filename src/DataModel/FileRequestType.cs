/*
 * File request operations, each stored as the character code of its letter, so Open equals 'O',
 * which is 79.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum FileRequestType
    {
        Close = 'C',
        Open = 'O',
        Read = 'R'
    }
}
