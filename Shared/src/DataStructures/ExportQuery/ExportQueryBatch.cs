/*
 * Holds the commands for exporting one table: queries run before the export, the SQLite select,
 * the MsSQL insert-where and insert commands, and queries run after. Clone builds new lists and
 * new command objects, so edits to the copy leave the original unchanged.
 */
namespace Shared.DataStructures.ExportQuery
{
    public class ExportQueryBatch
    {
        public List<ExportQueryCommand> PreExportSqlQueries { get; set; } = new();
        public ExportQueryCommand SqlExport { get; set; } = new(ExportQuerySource.SQLite, string.Empty);
        public ExportQueryCommand SqlExportInsertWhere { get; set; } = new(ExportQuerySource.MsSQL, string.Empty);
        public ExportQueryCommand SqlExportInsert { get; set; } = new(ExportQuerySource.MsSQL, string.Empty);
        public List<ExportQueryCommand> PostExportSqlQueries { get; set; } = new();

        public ExportQueryBatch Clone()
        {
            // The SqlExport copy is always given the SQLite source, not its current Source value.
            return new ExportQueryBatch
            {
                PreExportSqlQueries = new List<ExportQueryCommand>(PreExportSqlQueries.Select(q => new ExportQueryCommand(q.Source, q.Query, q.Parameters))),
                SqlExport = new ExportQueryCommand(ExportQuerySource.SQLite, SqlExport.Query, SqlExport.Parameters),
                SqlExportInsertWhere = new ExportQueryCommand(SqlExportInsertWhere.Source, SqlExportInsertWhere.Query, SqlExportInsertWhere.Parameters),
                SqlExportInsert = new ExportQueryCommand(SqlExportInsert.Source, SqlExportInsert.Query, SqlExportInsert.Parameters),
                PostExportSqlQueries = new List<ExportQueryCommand>(PostExportSqlQueries.Select(q => new ExportQueryCommand(q.Source, q.Query, q.Parameters)))
            };
        }
    }
}
