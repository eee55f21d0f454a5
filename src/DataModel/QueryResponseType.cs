/*
 * Kinds of database query response: a record, column headings, or one of three errors.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum QueryResponseType
    {
        Record = 0,
        SqlSyntaxError = 1,
        IntermediateFileError = 2,
        SqlErrorMessage = 3,
        ColumnHeadings = 4
    }
}
