/*
 * Whether a signal group serves vehicles (0) or pedestrians (1).
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SignalGroupType
    {
        Vehicle = 0,
        Pedestrian = 1
    }
}
