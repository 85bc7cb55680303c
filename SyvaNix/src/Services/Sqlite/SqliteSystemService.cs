/*
 * Keeps an application's bookkeeping state in a SQLite database: a Settings key/value table, a
 * TableStatuses table with a status and row counts per table, and RowValidators and
 * RowExportErrors tables keyed by table name and row id. Each public method that reaches the
 * database opens its own connection through SqliteConnectionService.OpenConnection, runs its SQL
 * and catches exceptions around that work, returning a failed Result with a formatted resource
 * message, so callers branch on Result instead of catching. The Create methods use plain CREATE
 * TABLE without IF NOT EXISTS, so they succeed once and must run before the methods that read or
 * write those tables. Writes follow an update-then-insert pattern, inserting only when the UPDATE
 * touched no row. Parameter definitions are flattened into Settings rows named
 * ParamDef.{id}.{field} and rebuilt by grouping rows on the id part of that key.
 */
using CSharpFunctionalExtensions;
using Microsoft.Data.Sqlite;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Parameters;
using System.Text.Json;
using SyvaNix.Enums;

namespace SyvaNix.Services.Sqlite
{
    public class SqliteSystemService
    {
        /// <summary>
        /// Only the string is kept; every call opens and disposes a fresh connection, so no
        /// connection or transaction outlives a single method.
        /// </summary>
        private readonly string _connectionString;

        public SqliteSystemService(string connectionString)
        {
            _connectionString = connectionString;
        }
        /// <summary>
        /// VACUUM rebuilds the database file to reclaim free pages; SQLite refuses it inside an
        /// open transaction, which is why it runs as a bare command on its own connection.
        /// </summary>
        public Result ExecuteVacuum()
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();
                command.CommandText = @"VACUUM;";
                command.ExecuteNonQuery();
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteSystemService_ExecuteVacuum_Error, ex.Message));
            }
        }
        /// <summary>
        /// Key is the primary key, so at most one row exists per key, which the update-then-insert
        /// writers below depend on; a second call fails because the table already exists and comes
        /// back as a failed Result.
        /// </summary>
        public Result CreateSettingsTable()
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();
                command.CommandText =
                @"CREATE TABLE Settings (
                          Key TEXT PRIMARY KEY UNIQUE NOT NULL,
                          Value TEXT
                        );";
                command.ExecuteNonQuery();
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteSystemService_EnsureSettingsTableExists_Error, ex.Message));
            }
        }

        /// <summary>
        /// One row per TableName; all three counts are NOT NULL, so every insert has to supply
        /// them, as SaveTableStatus does with zeros.
        /// </summary>
        public Result CreateTableStatuses()
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();
                command.CommandText =
                @"CREATE TABLE TableStatuses (
                        TableName TEXT PRIMARY KEY NOT NULL,
                        Status TEXT NOT NULL,
                        ImportedRows INTEGER NOT NULL,
                        WarningRows INTEGER NOT NULL,
                        ExportedRows INTEGER NOT NULL
                    );";
                command.ExecuteNonQuery();
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteSystemService_EnsureTableStatusesTableExists_Error, ex.Message));
            }
        }

        /// <summary>
        /// Upserts the status and all three counts of one table inside a transaction so the UPDATE
        /// and a possible INSERT commit together. Example: the first save for a table named Orders
        /// updates 0 rows and falls through to the INSERT; a later save updates the existing row
        /// and skips it.
        /// </summary>
        public Result SaveTableStatuses(TableData table)
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var transaction = connection.BeginTransaction();

                using var command = connection.CreateCommand();
                // Microsoft.Data.Sqlite rejects a command on a connection with a pending
                // transaction unless the command is bound to that transaction, so this assignment
                // is required.
                command.Transaction = transaction;
                command.CommandText =
                @"UPDATE TableStatuses SET
                            TableName = @name,
                            Status = @status,
                            ImportedRows = @importedRows,
                            WarningRows = @warningRows,
                            ExportedRows = @exportedRows
                            WHERE TableName = @name;";
                command.Parameters.AddWithValue("@name", table.Name);
                // The status is stored as the enum member name, which LoadTableStatuses and
                // LoadTableStatus parse back by name, so renaming a TableStatus member makes
                // stored rows unreadable.
                command.Parameters.AddWithValue("@status", table.TableStatus.ToString());
                command.Parameters.AddWithValue("@importedRows", table.ImportedRows);
                command.Parameters.AddWithValue("@warningRows", table.WarningRows);
                command.Parameters.AddWithValue("@exportedRows", table.ExportedRows);
                int rowsAffected = command.ExecuteNonQuery();

                // Zero affected rows means no row exists yet for this table name.
                if (rowsAffected == 0)
                {
                    // A second command is created rather than reusing the first, so its parameters
                    // are added again; it must join the same transaction.
                    using var insert = connection.CreateCommand();
                    insert.Transaction = transaction;
                    insert.CommandText =
                    @"INSERT INTO TableStatuses
                                    (TableName, Status, ImportedRows, WarningRows, ExportedRows)
                                    VALUES
                                    (@name, @status, @importedRows, @warningRows, @exportedRows);";
                    insert.Parameters.AddWithValue("@name", table.Name);
                    insert.Parameters.AddWithValue("@status", table.TableStatus.ToString());
                    insert.Parameters.AddWithValue("@importedRows", table.ImportedRows);
                    insert.Parameters.AddWithValue("@warningRows", table.WarningRows);
                    insert.Parameters.AddWithValue("@exportedRows", table.ExportedRows);
                    insert.ExecuteNonQuery();
                }

                // If any step above throws, Commit is never reached and disposing the transaction
                // rolls back, leaving the earlier row untouched.
                transaction.Commit();
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteSystemService_SaveTableStatuses_Error, ex.Message));
            }
        }

        /// <summary>
        /// Writes stored statuses into the caller's TableData objects in place, matching rows to
        /// objects by exact, case-sensitive Name. Objects with no stored row keep their current
        /// values. A stored row whose name matches no object ends the read with a failure, but rows
        /// read before it have already been applied, so the list can be partly updated.
        /// </summary>
        public Result LoadTableStatuses(List<TableData> tables)
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();

                command.CommandText =
                @"SELECT TableName, Status, ImportedRows, WarningRows, ExportedRows FROM TableStatuses;";

                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var tableName = reader.GetString(0);
                    var table = tables.FirstOrDefault(t => t.Name == tableName);
                    if (table is not null)
                    {
                        // Enum.Parse throws on a name that is not a TableStatus member, which the
                        // catch turns into a failed Result, unlike LoadAllTableStatuses, which
                        // maps such names to Unknown.
                        table.TableStatus = (TableStatus)Enum.Parse(typeof(TableStatus), reader.GetString(1));
                        table.ImportedRows = reader.GetInt32(2);
                        table.WarningRows = reader.GetInt32(3);
                        table.ExportedRows = reader.GetInt32(4);
                    }
                    else
                    {
                        return Result.Failure(Properties.Resources.SqliteSystemService_LoadTableStatuses_Missing + tableName);
                    }
                }

                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteSystemService_LoadTableStatuses_Error, ex.Message));
            }
        }

        /// <summary>
        /// Changes only the status and leaves the row counts as they are; when the table has no row
        /// yet, it inserts one with all three counts set to 0.
        /// </summary>
        public Result SaveTableStatus(string tableName, TableStatus status)
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();

                command.CommandText =
                    @"UPDATE TableStatuses SET Status = @status WHERE TableName = @tableName;";
                command.Parameters.AddWithValue("@tableName", tableName);
                command.Parameters.AddWithValue("@status", status.ToString());
                int rowsAffected = command.ExecuteNonQuery();

                if (rowsAffected == 0)
                {
                    // The same command is reused, and its @tableName and @status parameters stay
                    // bound, so the INSERT picks up the values already supplied.
                    command.CommandText =
                        @"INSERT INTO TableStatuses (TableName, Status, ImportedRows, WarningRows, ExportedRows) VALUES (@tableName, @status, 0, 0, 0);";
                    command.ExecuteNonQuery();
                }

                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteSystemService_SaveTableStatus_Error, ex.Message));
            }
        }

        /// <summary>
        /// Returns the stored status of one table, with separate failure messages for a missing
        /// row, an unparseable value and a database error.
        /// </summary>
        public Result<TableStatus> LoadTableStatus(string tableName)
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();

                command.CommandText =
                    @"SELECT Status FROM TableStatuses WHERE TableName = @tableName;";
                command.Parameters.AddWithValue("@tableName", tableName);

                var result = command.ExecuteScalar();
                // ExecuteScalar yields null when no row matches; Status is NOT NULL, so a matched
                // row always gives a value.
                if (result is null)
                {
                    return Result.Failure<TableStatus>(string.Format(Properties.Resources.SqliteSystemService_LoadTableStatus_Missing, tableName));
                }

                // Enum.TryParse accepts member names and also numeric strings, so a stored "Done"
                // parses by name, while "7" parses even if no member has that value; text that is
                // neither fails here.
                if (Enum.TryParse<TableStatus>(result.ToString(), out var status))
                {
                    return Result.Success(status);
                }

                return Result.Failure<TableStatus>(Properties.Resources.SqliteSystemService_LoadTableStatus_Invalid);
            }
            catch (Exception ex)
            {
                return Result.Failure<TableStatus>(string.Format(Properties.Resources.SqliteSystemService_LoadTableStatus_Error, ex.Message));
            }
        }

        /// <summary>
        /// Reads every stored status into a dictionary keyed by table name; TableName is the
        /// primary key, so no key repeats.
        /// </summary>
        public Result<Dictionary<string, TableStatus>> LoadAllTableStatuses()
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();

                command.CommandText =
                    @"SELECT TableName, Status FROM TableStatuses;";

                using var reader = command.ExecuteReader();
                var statuses = new Dictionary<string, TableStatus>();
                while (reader.Read())
                {
                    var tableName = reader.GetString(0);
                    // An unparseable status becomes TableStatus.Unknown instead of failing the
                    // whole read.
                    if (Enum.TryParse<TableStatus>(reader.GetString(1), out var status))
                    {
                        statuses[tableName] = status;
                    }
                    else
                    {
                        statuses[tableName] = TableStatus.Unknown;
                    }
                }

                return Result.Success(statuses);
            }
            catch (Exception ex)
            {
                return Result.Failure<Dictionary<string, TableStatus>>(string.Format(Properties.Resources.SqliteSystemService_LoadAllTableStatuses_Error, ex.Message));
            }
        }

        /// <summary>
        /// The composite primary key allows several validator ids per row but rejects the same
        /// validator twice for one row. The index uses IF NOT EXISTS while the table does not, so a
        /// repeated call fails at the table step before reaching it.
        /// </summary>
        public Result CreateRowValidatorsTable()
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"CREATE TABLE RowValidators (
                            TableName TEXT NOT NULL,
                            RowId INTEGER NOT NULL,
                            ValidatorId INTEGER NOT NULL,
                            PRIMARY KEY (TableName, RowId, ValidatorId)
                          );";
                    command.ExecuteNonQuery();
                }
                using (var indexCmd = connection.CreateCommand())
                {
                    indexCmd.CommandText = @"CREATE INDEX IF NOT EXISTS IX_RowValidators_Table_Row ON RowValidators (TableName, RowId);";
                    indexCmd.ExecuteNonQuery();
                }
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteService_CreateRowValidatorsTable_Error, ex.Message));
            }
        }

        /// <summary>
        /// Removes every validator row for one table; a table with no rows still returns success.
        /// </summary>
        public Result DeleteRowValidatorsForTable(string tableName)
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();
                command.CommandText = @"DELETE FROM RowValidators WHERE TableName = @tn;";
                command.Parameters.AddWithValue("@tn", tableName);
                command.ExecuteNonQuery();
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteRowService_DeleteRowValidatorsForTable_Error, tableName, ex.Message));
            }
        }

        /// <summary>
        /// The primary key (TableName, RowId) allows a single error message per row of a table.
        /// </summary>
        public Result CreateRowExportErrorsTable()
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"CREATE TABLE RowExportErrors (
                            TableName TEXT NOT NULL,
                            RowId INTEGER NOT NULL,
                            Message TEXT NOT NULL,
                            PRIMARY KEY (TableName, RowId)
                          );";
                    command.ExecuteNonQuery();
                }
                using (var indexCmd = connection.CreateCommand())
                {
                    indexCmd.CommandText = @"CREATE INDEX IF NOT EXISTS IX_RowExportErrors_Table_Row ON RowExportErrors (TableName, RowId);";
                    indexCmd.ExecuteNonQuery();
                }
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteService_CreateRowExportErrorsTable_Error, ex.Message));
            }
        }

        /// <summary>
        /// Removes every export error row for one table; zero matches still counts as success.
        /// </summary>
        public Result DeleteRowExportErrorsForTable(string tableName)
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();
                command.CommandText = @"DELETE FROM RowExportErrors WHERE TableName = @tn;";
                command.Parameters.AddWithValue("@tn", tableName);
                command.ExecuteNonQuery();
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteRowService_DeleteRowExportErrorsForTable_Error, tableName, ex.Message));
            }
        }

        /// <summary>
        /// Stores a parameter value under ParamDef.{key}.Value, next to the definition fields; for
        /// example key Limit becomes ParamDef.Limit.Value. LoadAllParameterDefinitions also groups
        /// this row but reads no Value field, and it needs a ParameterInputType row for every id it
        /// finds, so a value saved for an id without a saved definition makes that load fail.
        /// </summary>
        public Result SaveParameter(string key, string value)
        {
            try
            {
                var storageKey = $"ParamDef.{key}.Value";
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();

                command.CommandText =
                    @"UPDATE Settings SET Value = @value WHERE Key = @key;";
                command.Parameters.AddWithValue("@key", storageKey);
                command.Parameters.AddWithValue("@value", value);
                int rowsAffected = command.ExecuteNonQuery();

                // The command is reused with @key and @value still bound, so the INSERT writes the
                // same pair.
                if (rowsAffected == 0)
                {
                    command.CommandText =
                        @"INSERT INTO Settings (Key, Value) VALUES (@key, @value);";
                    command.ExecuteNonQuery();
                }

                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteRowService_SaveParameter_Error, key, ex.Message));
            }
        }

        /// <summary>
        /// Builds the same ParamDef.{key}.Value key as SaveParameter and returns the stored text.
        /// </summary>
        public Result<string> LoadParameter(string key)
        {
            try
            {
                var storageKey = $"ParamDef.{key}.Value";
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();

                command.CommandText =
                    @"SELECT Value FROM Settings WHERE Key = @key;";
                command.Parameters.AddWithValue("@key", storageKey);

                var result = command.ExecuteScalar();
                // null means no row for the key; DBNull means a row whose nullable Value column
                // holds NULL. Both count as missing.
                if (result is null || result == DBNull.Value)
                {
                    return Result.Failure<string>(string.Format(Properties.Resources.SqliteSystemService_LoadParameter_Missing, storageKey));
                }
                return Result.Success(result.ToString()!);
            }
            catch (Exception ex)
            {
                return Result.Failure<string>(string.Format(Properties.Resources.SqliteSystemService_LoadParameter_Error, ex.Message));
            }
        }

        /// <summary>
        /// Writes the seven fields of a definition as separate Settings rows in one transaction, so
        /// a failure partway leaves none of them changed. Example: ParameterId Limit produces keys
        /// such as ParamDef.Limit.LabelText and ParamDef.Limit.Required. The null check runs before
        /// the try and returns its own failure.
        /// </summary>
        public Result SaveParameterDefinition(ParameterDefinition definition)
        {
            if (definition is null)
            {
                return Result.Failure(Properties.Resources.SqliteSystemService_SaveParameterDefinition_Null);
            }

            var prefix = $"ParamDef.{definition.ParameterId}.";

            // A null Items list is stored as an empty JSON array; System.Text.Json writes each
            // pair as an object with Key and Value properties, which DeserializeItems reads back.
            var itemsJson = JsonSerializer.Serialize(definition.Items ?? new List<KeyValuePair<string, string>>());

            // Null strings become empty strings, the input type becomes its integer value and
            // Required becomes "1" or "0", matching how LoadAllParameterDefinitions decodes each
            // field.
            var fields = new Dictionary<string, string>
            {
                { "LabelText", definition.LabelText ?? string.Empty },
                { "ParameterInputType", ((int)definition.ParameterInputType).ToString() },
                { "Items", itemsJson },
                { "DefaultValue", definition.DefaultValue ?? string.Empty },
                { "ToolTipTitle", definition.ToolTipTitle ?? string.Empty },
                { "ToolTipText", definition.ToolTipText ?? string.Empty },
                { "Required", definition.Required ? "1" : "0" }
            };

            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var transaction = connection.BeginTransaction();

                foreach (var kv in fields)
                {
                    UpdateOrInsert(connection, transaction, prefix + kv.Key, kv.Value);
                }

                transaction.Commit();
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteSystemService_SaveParameterDefinition_Error, ex.Message));
            }
        }

        /// <summary>
        /// Upserts one Settings row on the caller's connection and transaction; the transaction
        /// must belong to that connection. Errors are rethrown wrapped with the key in the message,
        /// so the caller's catch reports which field failed and its transaction rolls back.
        /// </summary>
        private void UpdateOrInsert(SqliteConnection connection, SqliteTransaction tx, string key, string value)
        {
            try
            {
                int affected;
                using (var update = connection.CreateCommand())
                {
                    update.Transaction = tx;
                    update.CommandText = "UPDATE Settings SET Value = @v WHERE Key = @k;";
                    update.Parameters.AddWithValue("@v", value ?? string.Empty);
                    update.Parameters.AddWithValue("@k", key);
                    affected = update.ExecuteNonQuery();
                }
                // A positive count means the key already existed and was updated, so no INSERT is
                // needed.
                if (affected > 0)
                {
                    return;
                }
                using var insert = connection.CreateCommand();
                insert.Transaction = tx;
                insert.CommandText = "INSERT INTO Settings (Key, Value) VALUES (@k, @v);";
                insert.Parameters.AddWithValue("@k", key);
                insert.Parameters.AddWithValue("@v", value ?? string.Empty);
                insert.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(Properties.Resources.SqliteSystemService_UpdateOrInsert_Error, key, ex.Message), ex);
            }
        }

        /// <summary>
        /// Works in two passes: first it reads every Settings row whose key starts with ParamDef.
        /// and groups values by parameter id and field, then it builds one ParameterDefinition per
        /// id. Any exception in either pass, including a bad key or an unparseable input type,
        /// fails the whole load instead of skipping the bad entry.
        /// </summary>
        public Result<List<ParameterDefinition>> LoadAllParameterDefinitions()
        {
            try
            {
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                var groups = new Dictionary<string, Dictionary<string, string>>();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT Key, Value FROM Settings WHERE Key LIKE 'ParamDef.%';";
                    using var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var fullKey = reader.GetString(0);
                        // GetString throws on a NULL Value, which also fails the whole load.
                        var value = reader.GetString(1);
                        // Example: ParamDef.Limit.Required splits into ParamDef, Limit and
                        // Required; an id containing a dot yields more than three parts and is
                        // rejected below.
                        var parts = fullKey.Split('.');
                        if (parts.Length != 3)
                        {
                            // The exception is caught by the outer catch and returned as a failed
                            // Result.
                            throw new InvalidOperationException("Nieprawidłowy format klucza parametru: " + fullKey);
                        }
                        var parameterId = parts[1];
                        var field = parts[2];
                        // The first row seen for an id creates its field map; later rows for that
                        // id add or overwrite fields, including the Value row written by
                        // SaveParameter.
                        if (!groups.ContainsKey(parameterId))
                        {
                            groups[parameterId] = new Dictionary<string, string>();
                        }
                        groups[parameterId][field] = value;
                    }
                }
                var result = new List<ParameterDefinition>();
                foreach (var kv in groups)
                {
                    var map = kv.Value;
                    // Missing fields read as empty strings through Get, but int.Parse of an empty
                    // ParameterInputType throws, so every id needs that field. Only the exact text
                    // "1" makes Required true.
                    var def = new ParameterDefinition
                    {
                        ParameterId = kv.Key,
                        LabelText = Get(map, "LabelText"),
                        ParameterInputType = (ParameterInputType)int.Parse(Get(map, "ParameterInputType")),
                        Items = DeserializeItems(Get(map, "Items")),
                        DefaultValue = Get(map, "DefaultValue"),
                        ToolTipTitle = Get(map, "ToolTipTitle"),
                        ToolTipText = Get(map, "ToolTipText"),
                        Required = Get(map, "Required") == "1"
                    };
                    result.Add(def);
                }
                return Result.Success(result);
            }
            catch (Exception ex)
            {
                return Result.Failure<List<ParameterDefinition>>(string.Format(Properties.Resources.SqliteSystemService_LoadAllParameterDefinitions_Error, ex.Message));
            }
        }

        /// <summary>
        /// Returns an empty string for a field that was never stored, so missing text fields load
        /// as empty rather than null.
        /// </summary>
        private string Get(Dictionary<string, string> map, string key)
        {
            return map.TryGetValue(key, out var val) ? val : string.Empty;
        }

        /// <summary>
        /// Decodes the Items JSON written by SaveParameterDefinition. Blank text, JSON null and
        /// malformed JSON all give an empty list, so this method never throws and bad item data
        /// does not fail the load.
        /// </summary>
        private List<KeyValuePair<string, string>> DeserializeItems(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new List<KeyValuePair<string, string>>();
            }
            try
            {
                return JsonSerializer.Deserialize<List<KeyValuePair<string, string>>>(json) ?? new List<KeyValuePair<string, string>>();
            }
            catch
            {
                return new List<KeyValuePair<string, string>>();
            }
        }

        /// <summary>
        /// Stores the step's integer value under the fixed key Step. Because Value has TEXT
        /// affinity, SQLite stores the number as text, so step 3 is kept as "3".
        /// </summary>
        public Result SaveStep(WizardStep step)
        {
            try
            {
                var key = "Step";
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();

                command.CommandText =
                    @"UPDATE Settings SET Value = @value WHERE Key = @key;";
                command.Parameters.AddWithValue("@key", key);
                // The reused command keeps these two parameters bound, so the INSERT below writes
                // the same key and value.
                command.Parameters.AddWithValue("@value", (int)step);
                int rowsAffected = command.ExecuteNonQuery();

                if (rowsAffected == 0)
                {
                    command.CommandText =
                        @"INSERT INTO Settings (Key, Value) VALUES (@key, @value);";
                    command.ExecuteNonQuery();
                }

                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteSystemService_SaveStep_Error, ex.Message));
            }
        }

        /// <summary>
        /// Reads back the step saved by SaveStep; a missing row or NULL value gives a failure
        /// naming the key.
        /// </summary>
        public Result<WizardStep> LoadStep()
        {
            try
            {
                var key = "Step";
                using var connection = SqliteConnectionService.OpenConnection(_connectionString);
                using var command = connection.CreateCommand();

                command.CommandText =
                    @"SELECT Value FROM Settings WHERE Key = @key;";
                command.Parameters.AddWithValue("@key", key);

                var result = command.ExecuteScalar();
                if (result is null || result == DBNull.Value)
                {
                    return Result.Failure<WizardStep>(string.Format(Properties.Resources.SqliteSystemService_LoadStep_Missing, key));
                }
                // Convert.ToInt32 parses the stored text, so "3" becomes 3 and then WizardStep 3;
                // non-numeric text throws and is returned as a failure, and the enum cast does not
                // check that the number names a defined step.
                return Result.Success((WizardStep)Convert.ToInt32(result));
            }
            catch (Exception ex)
            {
                return Result.Failure<WizardStep>(string.Format(Properties.Resources.SqliteSystemService_LoadStep_Error, ex.Message));
            }
        }
    }
}
