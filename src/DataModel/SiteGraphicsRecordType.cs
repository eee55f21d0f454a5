/*
 * Site graphics record kinds stored as character codes; ':' and ';' are the characters right after
 * '9', so the values run 48 to 54, then 58 and 59.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum SiteGraphicsRecordType
    {
        Location = '0',
        Coordinates = '1',
        Arm = '2',
        SignalGroup = '3',
        Phase = '4',
        Street = '5',
        Detector = '6',
        DetectorFeeder = ':',
        RailwayLine = ';'
    }
}
