/*
 * Banded degree-of-saturation ranges: 0 means no data, and values 1 to 7 cover 0 up to 1.25 and
 * above.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum DegreeOfSaturationIndex
    {
        NoData,
        From0To0_49,
        From0_50To0_74,
        From0_75To0_84,
        From0_85To0_94,
        From0_95To1_09,
        From1_10To1_24,
        GreaterThanOrEqualTo1_25
    }
}
