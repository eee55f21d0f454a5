/*
 * Banded flow ratio values: 0 means no data, 1 to 6 cover rising ranges of the ratio, and 7
 * signals a detector alarm.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum FlowRatioIndex
    {
        NoData = 0,
        From0To0_39 = 1,
        From0_4To0_59 = 2,
        FlowRatioFrom0_6To0_79 = 3,
        From0_8To0_99 = 4,
        From1_0To1_19 = 5,
        GreaterThanOrEqualTo1_2 = 6,
        DetectorAlarm = 7
    }
}
