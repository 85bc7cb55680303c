/*
 * Bundles what one export run needs: the target kind, optional SQLite and MS SQL connections, and
 * the table being exported.
 */
using Shared.Connections.MsSql;
using Shared.DataStructures;
using SyvaNix.Enums;
using SyvaNix.Services.Sqlite;

namespace SyvaNix.Services.Export
{
    public class ExportContext
    {
        public ExportType ExportType { get; set; }
        public SqliteService? SqliteService { get; set; }
        public MsSqlConnectionConfig? MsSqlConnectionConfig { get; set; }
        public TableData ExportTable { get; set; }
    }
}
