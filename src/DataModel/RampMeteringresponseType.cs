/*
 * Ramp metering response codes: 1 for a system response, 2 for a set red time response.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum RampMeteringresponseType
    {
        RampMeteringSystemresponse = 1,
        SetRampMeteringSystemRedTimeresponse = 2
    }
}
