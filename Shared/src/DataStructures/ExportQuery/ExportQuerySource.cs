/*
 * Lists the two database kinds, SQLite and SQL Server, for export queries.
 */
namespace Shared.DataStructures.ExportQuery
{
    public enum ExportQuerySource
    {
        SQLite,
        MsSQL
    }
}
