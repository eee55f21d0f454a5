/*
 * Lower-cases a QueryType name, inserting a space before each capital after the first character;
 * AbcDef would become "abc def".
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Query
{
    using System.Linq;

    public static class QueryTypeExtensions
    {
        public static string ToSpacedString(this QueryType queryType)
        {
            var  value = string.Concat(queryType.ToString().Select((x, i) => i > 0 && char.IsUpper(x) ? $" {x}" : x.ToString()));
            return value.ToLower();
        }
    }
}
