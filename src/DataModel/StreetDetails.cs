/*
 * Pairs a street name with an index number.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public class StreetDetails
    {
        public string StreetName { get; set; }

        public int IndexNumber { get; set; }
    }
}
