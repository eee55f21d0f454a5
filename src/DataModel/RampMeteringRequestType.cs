/*
 * Ramp metering request codes, starting at 2: set red time, or system request.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum RampMeteringRequestType
    {
        SetRampMeteringSystemRedTimeRequest = 2,
        RampMeteringSystemRequest = 3
    }
}
