/*
 * Creates, drops, empties and probes SQLite tables by name through the stored connection string.
 * Each method opens and disposes its own connection, so calls share no state beyond that string
 * and can run in any order. CreateTableFromModel turns a TableData column map into a STRICT CREATE
 * TABLE statement. It maps each data type name to INTEGER, REAL, TEXT or BLOB and adds a RowStatus
 * column and any unique constraints. Methods that return Result report bad input or caught
 * exceptions as failures instead of throwing.
 */
using CSharpFunctionalExtensions;
using Microsoft.Data.Sqlite;
using Shared.DataStructures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyvaNix.Properties;

namespace SyvaNix.Services.Sqlite
{
    public class SqliteTableService
    {
        private readonly string _connectionString;

        public SqliteTableService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// The name is bound as a parameter and must match exactly, so a null name or a difference
        /// in letter case yields false.
        /// </summary>
        public bool DoesTableExist(string tableName)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=$name;";
            cmd.Parameters.AddWithValue("$name", (object?)tableName ?? DBNull.Value);

            var result = cmd.ExecuteScalar();
            return result != null && result.ToString() == tableName;
        }

        /// <summary>
        /// Validation runs before any connection opens: a null table, a blank name or no columns
        /// each return a failure at once.
        /// </summary>
        public Result CreateTableFromModel(TableData table)
        {
            if (table == null)
                return Result.Failure(Resources.SqliteTableService_CreateTableFromModel_NullTable);

            if (string.IsNullOrWhiteSpace(table.Name))
                return Result.Failure(Resources.SqliteTableService_CreateTableFromModel_EmptyName);

            if (table.StructureColumns == null || table.StructureColumns.Count == 0)
                return Result.Failure(string.Format(Resources.SqliteTableService_CreateTableFromModel_NoColumns, table.Name));

            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);

                var columnDefinitions = new List<string>();

                foreach (var column in table.StructureColumns)
                {
                    var columnName = column.Key;
                    var columnInfo = column.Value;

                    // The enum value's name is uppercased and mapped, so a value named NVarChar
                    // becomes NVARCHAR and then TEXT.
                    var columnType = MapToSqliteType(columnInfo.ColumnDataType.ToString());
                    if (columnType.Equals("DECIMAL", StringComparison.OrdinalIgnoreCase))
                    {
                        var precision = columnInfo.GetType().GetProperty("Precision")?.GetValue(columnInfo) as int?;
                        var scale = columnInfo.GetType().GetProperty("Scale")?.GetValue(columnInfo) as int?;
                        if (precision.HasValue && scale.HasValue)
                        {
                            columnType += $"({precision.Value},{scale.Value})";
                        }
                    }

                    var definition = new StringBuilder($"{columnName} {columnType}");

                    // Key modifiers apply only to a column named exactly idLocal. SQLite accepts
                    // AUTOINCREMENT only on an INTEGER PRIMARY KEY, so an auto-increment idLocal
                    // without the primary-key flag makes CREATE fail, and the error comes back
                    // through the catch.
                    if (columnInfo.IsPrimaryKey && columnName.Equals("idLocal"))
                        definition.Append(" PRIMARY KEY");

                    if (columnInfo.IsAutoIncrement && columnName.Equals("idLocal"))
                        definition.Append(" AUTOINCREMENT");

                    if (!columnInfo.IsNullable)
                        definition.Append(" NOT NULL");

                    columnDefinitions.Add(definition.ToString());
                }

                // Added after all model columns, so RowStatus always comes after them and before
                // any constraints.
                columnDefinitions.Add("RowStatus INT NOT NULL DEFAULT 'New'");

                if (table.UniqueConstraints != null && table.UniqueConstraints.Count > 0)
                {
                    foreach (var constraint in table.UniqueConstraints)
                    {
                        // Each non-empty list of column names becomes one table-level clause, so
                        // [a, b] gives UNIQUE (a, b); null or empty lists are skipped.
                        if (constraint != null && constraint.Count > 0)
                        {
                            var constraintClause = "UNIQUE (" + string.Join(", ", constraint) + ")";
                            columnDefinitions.Add(constraintClause);
                        }
                    }
                }

                // The table name is double-quoted with inner quotes doubled, so my"t becomes
                // "my""t". STRICT makes SQLite enforce the declared column types on insert.
                var createQuery = $"CREATE TABLE \"{table.Name.Replace("\"", "\"\"")}\" ({string.Join(", ", columnDefinitions)}) STRICT;";

                using var command = connection.CreateCommand();
                command.CommandText = createQuery;
                command.ExecuteNonQuery();

                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Resources.SqliteTableService_CreateTableFromModel_Error, table.Name, ex.Message));
            }
        }

        /// <summary>
        /// Matching ignores case because of ToUpper, and any name not listed falls back to TEXT.
        /// </summary>
        private static string MapToSqliteType(string type)
        {
            switch (type.ToUpper())
            {
                case "INT":
                case "BIT":
                case "INTEGER":
                case "TINYINT":
                case "BIGINT":
                case "SMALLINT":
                    return "INTEGER";

                case "DECIMAL":
                case "NUMERIC":
                case "MONEY":
                case "FLOAT":
                case "REAL":
                    return "REAL";

                case "VARCHAR":
                case "NVARCHAR":
                case "DATETIME":
                case "NCHAR":
                case "CHAR":
                case "TEXT":
                case "DATE":
                case "UNIQUEIDENTIFIER":
                    return "TEXT";

                case "BINARY":
                case "IMAGE":
                case "VARBINARY":
                    return "BLOB";

                default:
                    return "TEXT";
            }
        }

        /// <summary>
        /// IF EXISTS makes dropping an absent table succeed, so only a blank name or a database
        /// error fails.
        /// </summary>
        public Result DropTable(string tableName)
        {
            if (string.IsNullOrWhiteSpace(tableName))
                return Result.Failure(Resources.SqliteTableService_DropTable_EmptyName);

            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);

                using var command = connection.CreateCommand();
                command.CommandText = "DROP TABLE IF EXISTS \"" + tableName.Replace("\"", "\"\"") + "\";";
                command.ExecuteNonQuery();

                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Resources.SqliteTableService_DropTable_Error, tableName, ex.Message));
            }
        }

        /// <summary>
        /// DELETE with no WHERE removes every row but keeps the table and its schema; a missing
        /// table throws and comes back as a failure.
        /// </summary>
        public Result ClearTable(string tableName)
        {
            if (string.IsNullOrWhiteSpace(tableName))
                return Result.Failure(Resources.SqliteTableService_ClearTable_EmptyName);

            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);

                using var command = connection.CreateCommand();
                command.CommandText = "DELETE FROM \"" + tableName.Replace("\"", "\"\"") + "\";";
                command.ExecuteNonQuery();

                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Resources.SqliteTableService_ClearTable_Error, tableName, ex.Message));
            }
        }

        /// <summary>
        /// EXISTS yields 1 as soon as one row is found. Any exception, such as a missing table or a
        /// null name, is caught and returned as false, so false does not tell an empty table from
        /// an absent one.
        /// </summary>
        public bool TableHasRows(string tableName)
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT EXISTS(SELECT 1 FROM \"" + tableName.Replace("\"", "\"\"") + "\" LIMIT 1);";

                var result = Convert.ToInt32(command.ExecuteScalar());
                return result == 1;
            }
            catch
            {
                return false;
            }
        }
    }
}
