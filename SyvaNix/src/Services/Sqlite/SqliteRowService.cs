using CSharpFunctionalExtensions;
using Microsoft.Data.Sqlite;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Services.Validators;
using System.Data;
using System.Globalization;
using System.Text;

namespace SyvaNix.Services.Sqlite
{
    public class SqliteRowService
    {
        private readonly string _connectionString;

        public SqliteRowService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Inserts all rows of the table plus their validator links and export errors in one
        /// transaction. Either everything is stored or nothing is.
        /// </summary>
        public Result SaveTableRows(TableData table)
        {
            // Null or empty input is a failure here, unlike UpdateRows and DeleteRows, which treat
            // an empty set as success.
            if (table == null || table.Rows == null || table.Rows.Count == 0)
            {
                return Result.Failure(Properties.Resources.SqliteRowService_SaveTableRows_NoData);
            }

            List<string> columnNames = new();
            for (int i = 0; i < table.StructureColumns.Count; i++)
            {
                columnNames.Add(table.StructureColumns[i].Key);
            }
            // The insert always writes a RowStatus column. It is added when the structure lacks
            // it, and it must come last because InsertTableRows writes row.RowStatus into the
            // final parameter.
            if (!columnNames.Contains("RowStatus"))
            {
                columnNames.Add("RowStatus");
            }
            try
            {
                using (var connection = SqliteConnectionService.OpenConnection(_connectionString))
                using (var tx = connection.BeginTransaction())
                {
                    Result<int> insertRowsResult = InsertTableRows(
                        connection, tx, table, columnNames,
                        out List<(long rowId, List<IValidator> validators)> rowValidators,
                        out List<(long rowId, string? error)> rowExportErrors);

                    if (insertRowsResult.IsFailure)
                    {
                        tx.Rollback();
                        return Result.Failure(insertRowsResult.Error);
                    }

                    // An empty Rows list was rejected earlier, so zero here means nothing was
                    // written. Rolling back keeps a failed save from leaving partial state.
                    if (insertRowsResult.Value == 0)
                    {
                        tx.Rollback();
                        return Result.Failure(Properties.Resources.SqliteRowService_SaveTableRows_NoRowsSaved);
                    }

                    // Validators and export errors are written only after every row insert
                    // succeeded, in the same transaction. A failure in any step rolls back the
                    // whole table save.
                    Result insertValidatorsResult = InsertRowValidatorsForRows(connection, tx, table.Name, rowValidators);

                    if (insertValidatorsResult.IsFailure)
                    {
                        tx.Rollback();
                        return insertValidatorsResult;
                    }

                    Result insertExportErrorsResult = InsertRowExportErrorsForRows(connection, tx, table.Name, rowExportErrors);

                    if (insertExportErrorsResult.IsFailure)
                    {
                        tx.Rollback();
                        return insertExportErrorsResult;
                    }

                    tx.Commit();
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                return Result.Failure(
                    string.Format(Properties.Resources.SqliteRowService_SaveTableRows_BulkError, ex.Message)
                );
            }
        }

        /// <summary>
        /// Inserts all data rows into SQLite under the same connection/transaction.
        /// </summary>
        private Result<int> InsertTableRows(
            SqliteConnection connection,
            SqliteTransaction tx,
            TableData table,
            List<string> columnNames,
            out List<(long rowId, List<IValidator> validators)> rowValidators,
            out List<(long rowId, string? error)> rowExportErrors)
        {
            rowValidators = new List<(long rowId, List<IValidator> validators)>();
            rowExportErrors = new List<(long rowId, string? error)>();
            int insertedCount = 0;

            // Build parameterized INSERT once.
            StringBuilder sb = new();
            sb.Append("INSERT INTO \"");
            sb.Append(table.Name);
            sb.Append("\" (");
            for (int i = 0; i < columnNames.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append("\"");
                sb.Append(columnNames[i]);
                sb.Append("\"");
            }
            sb.Append(") VALUES (");
            for (int i = 0; i < columnNames.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append("@p");
                sb.Append(i);
            }
            sb.Append(");");

            using var cmd = connection.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = sb.ToString();
            for (int i = 0; i < columnNames.Count; i++)
            {
                // The parameters are created once with DbType.Object and reused for every row, so
                // each row only overwrites values. Parameter @pN corresponds to columnNames[N].
                cmd.Parameters.Add(new SqliteParameter("@p" + i, DbType.Object));
            }
            for (int r = 0; r < table.Rows.Count; r++)
            {
                RowData row = table.Rows[r];
                try
                {
                    for (int c = 0; c < table.StructureColumns.Count; c++)
                    {
                        // Only the first StructureColumns.Count parameters are filled from the
                        // row. RowStatus is assumed to be the last column name, so the column
                        // count must not exceed the parameter count minus one. If "RowStatus"
                        // already appears among the structure columns, the loop fills its slot
                        // from the row and the line after overwrites it with row.RowStatus.
                        // Microsoft.Data.Sqlite writes a decimal as text with a forced decimal
                        // point ('2.0'): it goes as the text a person reads ('2', '12.35'), which
                        // the STRICT INTEGER and REAL columns still store as a number.
                        cmd.Parameters[c].Value = row[c] is decimal d ? d.ToString("0.############################", CultureInfo.InvariantCulture) : row[c] ?? DBNull.Value;
                    }
                    // RowStatus as Int32
                    cmd.Parameters[columnNames.Count - 1].Value = row.RowStatus;
                    cmd.ExecuteNonQuery();
                    // The id used to link validators and export errors is taken from the row's
                    // first value and converted to long. A row with no values, or with null first,
                    // is linked under id 0. DeleteRowValidators and LoadTableRows match RowId
                    // against the table's SQLite rowid, so the first column must hold that value
                    // for the links to line up.
                    long rowId = row.Count() > 0 && row[0] != null ? Convert.ToInt64(row[0]) : 0;
                    rowValidators.Add((rowId, row.RowStatusReasons));
                    rowExportErrors.Add((rowId, row.ExportError));
                    insertedCount++;
                }
                catch (Exception ex)
                {
                    // The row number is reported 1-based. Returning here leaves the transaction
                    // open, and SaveTableRows rolls it back on this failure.
                    int displayRow = r + 1;
                    return Result.Failure<int>(
                        string.Format(Properties.Resources.SqliteRowService_InsertTableRows_ErrorRow, displayRow, ex.Message)
                    );
                }
            }
            return Result.Success(insertedCount);
        }

        private Result InsertRowValidatorsForRows(
            SqliteConnection connection,
            SqliteTransaction tx,
            string? tableName,
            List<(long rowId, List<IValidator> validators)> rowValidators)
        {
            foreach ((long rowId, List<IValidator> validators) in rowValidators)
            {
                // Rows with a null or empty validator list get no RowValidators entries.
                if (validators != null && validators.Count > 0)
                {
                    Result result = SaveRowValidators(connection, tx, tableName, rowId, validators);
                    if (result.IsFailure)
                    {
                        return result;
                    }
                }
            }
            return Result.Success();
        }

        private Result InsertRowExportErrorsForRows(
            SqliteConnection connection,
            SqliteTransaction tx,
            string? tableName,
            List<(long rowId, string? error)> rowExportErrors)
        {
            foreach ((long rowId, string? exportError) in rowExportErrors)
            {
                // A null export error writes nothing. An empty string is still stored as a row.
                if (exportError != null)
                {
                    Result result = SaveRowExportErrors(connection, tx, tableName, rowId, exportError);
                    if (result.IsFailure)
                    {
                        return result;
                    }
                }
            }
            return Result.Success();
        }

        /// <summary>
        /// Each dictionary must contain "idLocal". All rows are updated in one transaction, and the
        /// first failure stops the rest.
        /// </summary>
        public Result UpdateRows(
            TableData table,
            IEnumerable<IDictionary<string, object>> rowsModified)
        {
            if (table == null)
            {
                return Result.Failure(Properties.Resources.SqliteRowService_UpdateRows_NoTable);
            }
            // Nothing to update counts as success and opens no connection.
            if (rowsModified == null || !rowsModified.Any())
            {
                return Result.Success();
            }

            try
            {
                using (var connection = SqliteConnectionService.OpenConnection(_connectionString))
                using (var tx = connection.BeginTransaction())
                {
                    foreach (IDictionary<string, object> row in rowsModified)
                    {
                        Result result = UpdateSingleRow(connection, tx, table, row);
                        if (result.IsFailure)
                        {
                            // Returning without Commit lets disposal of the transaction discard
                            // the updates already made for earlier rows.
                            return result;
                        }
                    }
                    tx.Commit();
                }
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(
                    string.Format(Properties.Resources.SqliteRowService_UpdateRows_UpdateError, ex.Message)
                );
            }
        }

        /// <summary>
        /// Performs an UPDATE for a single row under an existing tx.
        /// Skips idLocal.
        /// </summary>
        private Result UpdateSingleRow(
            SqliteConnection connection,
            SqliteTransaction tx,
            TableData table,
            IDictionary<string, object> row)
        {
            if (table == null)
            {
                return Result.Failure(Properties.Resources.SqliteRowService_UpdateSingleRow_NoTable);
            }
            if (row == null)
            {
                return Result.Failure(Properties.Resources.SqliteRowService_UpdateSingleRow_NoRow);
            }

            // These keys are not table columns. idLocal identifies the row, and the other two are
            // stored in RowValidators and RowExportErrors.
            List<string> columnNames = row.Keys.Where(k => k != "idLocal" && k != "RowStatusReasons" && k != "ExportError").ToList();


            // A row holding only idLocal and the two extra keys issues no UPDATE, but its
            // validators and export error are still replaced.
            if (columnNames.Count > 0)
            {
                // Example: keys Name and Qty give "Name" = @s0, "Qty" = @s1.
                string setClause = string.Join(", ", columnNames.Select((c, i) => $"\"{c}\" = @s{i}"));

                using (var cmd = connection.CreateCommand())
                {
                    cmd.Transaction = tx;
                    cmd.CommandText = $"UPDATE \"{table!.Name}\" SET {setClause} WHERE \"idLocal\" = @idLocal;";

                    for (int i = 0; i < columnNames.Count; i++)
                    {
                        object? value = row[columnNames[i]] ?? DBNull.Value;
                        cmd.Parameters.AddWithValue("@s" + i, value);
                    }
                    cmd.Parameters.AddWithValue("@idLocal", row["idLocal"]);
                    cmd.ExecuteNonQuery();
                }
            }



            if (row.ContainsKey("RowStatusReasons"))
            {
                var raw = row["RowStatusReasons"];
                // A value that is not a List<IValidator> is ignored, and the stored validators
                // stay as they were.
                var reasons = raw as List<IValidator>;
                if (reasons != null)
                {
                    // The links are keyed by idLocal converted to int here, while InsertTableRows
                    // keys them by the row's first value.
                    Result result = UpdateRowValidators(connection, tx, table!.Name, Convert.ToInt32(row["idLocal"]), reasons);
                    if (result.IsFailure)
                    {
                        return result;
                    }
                }
            }

            if (row.ContainsKey("ExportError"))
            {
                // A null ExportError value throws here; the exception is caught by UpdateRows and
                // reported as an update error.
                Result result = UpdateRowExportErrors(connection, tx, table!.Name, Convert.ToInt32(row["idLocal"]), row["ExportError"].ToString()!);
                if (result.IsFailure)
                {
                    return result;
                }
            }

            return Result.Success();
        }

        public Result MarkRowsAsNotMapped(TableData table)
        {
            // Only rows in the valid (3) and warning (8) states change. 3 becomes 7 and 8 becomes
            // 12. The WHERE clause restricts the rows so the CASE never yields NULL.
            int validStatus = 3;
            int warningStatus = 8;
            int notMappedStatus = 7;
            int exportedWithWarningNotMappedStatus = 12;

            try
            {
                using (var connection = SqliteConnectionService.OpenConnection(_connectionString))
                using (var tx = connection.BeginTransaction())
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.Transaction = tx;
                        cmd.CommandText = "UPDATE \"" + table.Name + "\" " +
                            "SET \"RowStatus\" = CASE " +
                                $"WHEN \"RowStatus\" = @valid THEN @notMapped " +
                                $@"WHEN ""RowStatus"" = @warning THEN @exportedWithWarningNotMapped " +
                            "END " +
                            "WHERE \"RowStatus\" IN (@valid, @warning);";

                        cmd.Parameters.AddWithValue("@valid", validStatus);
                        cmd.Parameters.AddWithValue("@warning", warningStatus);
                        cmd.Parameters.AddWithValue("@notMapped", notMappedStatus);
                        cmd.Parameters.AddWithValue("@exportedWithWarningNotMapped", exportedWithWarningNotMappedStatus);
                        cmd.ExecuteNonQuery();
                    }

                    tx.Commit();
                }
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(
                    string.Format(Properties.Resources.SqliteRowService_MarkRowsAsNotMapped_Error, ex.Message)
                );
            }
        }

        /// <summary>
        /// Replaces the validator links of one row: delete everything, then insert the new list. An
        /// empty list leaves the row with no links.
        /// </summary>
        private Result UpdateRowValidators(
            SqliteConnection connection,
            SqliteTransaction tx,
            string? tableName,
            int tableId,
            List<IValidator> rowStatusReasons)
        {
            try
            {
                // delete existing result rows for this row
                using (var delCmd = connection.CreateCommand())
                {
                    delCmd.Transaction = tx;
                    delCmd.CommandText =
                        "DELETE FROM RowValidators " +
                        "WHERE TableName = @tn AND RowId = @rid;";
                    delCmd.Parameters.AddWithValue("@tn", tableName!);
                    delCmd.Parameters.AddWithValue("@rid", tableId);
                    delCmd.ExecuteNonQuery();
                }

                // insert new results (if any)
                if (rowStatusReasons != null && rowStatusReasons.Count > 0)
                {
                    Result result = SaveRowValidators(connection, tx, tableName, tableId, rowStatusReasons);
                    if (result.IsFailure)
                    {
                        return result;
                    }
                }

                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(
                    string.Format(Properties.Resources.SqliteRowService_UpdateRowValidators_Error, ex.Message)
                );
            }
         }

        /// <summary>
        /// Replaces the export error of one row in the same delete-then-insert way.
        /// </summary>
        private Result UpdateRowExportErrors(
            SqliteConnection connection,
            SqliteTransaction tx,
            string? tableName,
            int tableId,
            string exportErrors)
        {
            try
            {
                // delete existing result rows for this row
                using (var delCmd = connection.CreateCommand())
                {
                    delCmd.Transaction = tx;
                    delCmd.CommandText =
                        "DELETE FROM RowExportErrors " +
                        "WHERE TableName = @tn AND RowId = @rid;";
                    delCmd.Parameters.AddWithValue("@tn", tableName!);
                    delCmd.Parameters.AddWithValue("@rid", tableId);
                    delCmd.ExecuteNonQuery();
                }

                // insert new result (if any)
                if (exportErrors != null)
                {
                    Result result = SaveRowExportErrors(connection, tx, tableName, tableId, exportErrors);
                    if (result.IsFailure)
                    {
                        return result;
                    }
                }

                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(
                    string.Format(Properties.Resources.SqliteRowService_UpdateRowExportErrors_Error, ex.Message)
                );
            }
        }

        /// <summary>
        /// Deletes rows in the given table by their idLocal values.
        /// </summary>
        public Result DeleteRows(string tableName, IEnumerable<IDictionary<string, object>> rowsToDelete)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return Result.Failure(Properties.Resources.SqliteRowService_DeleteRows_NoTableName);
            }

            if (rowsToDelete == null || !rowsToDelete.Any())
            {
                return Result.Success();
            }

            // 1) Collect all idLocal into List
            List<int> allIds = new();
            foreach (var dict in rowsToDelete)
            {
                allIds.Add(Convert.ToInt32(dict["idLocal"]));
            }

            // 2) Chunk and execute deletes inside one transaction
            try
            {
                using (var connection = SqliteConnectionService.OpenConnection(_connectionString))
                using (var tx = connection.BeginTransaction())
                {
                    // 2a) Delete related results for this table and these row IDs
                    Result delResult = DeleteRowValidators(connection, tx, tableName, allIds);
                    if (delResult.IsFailure)
                    {
                        // Returning before Commit lets disposal roll back the transaction, so no
                        // rows are deleted.
                        return delResult;
                    }

                    // 2b) Batch delete rows by Id chunk
                    int batchSize = 800;
                    for (int offset = 0; offset < allIds.Count; offset += batchSize)
                    {
                        int count = Math.Min(batchSize, allIds.Count - offset);
                        StringBuilder paramBuilder = new();

                        using (var cmd = connection.CreateCommand())
                        {
                            cmd.Transaction = tx;

                            // Build DELETE ... WHERE idLocal IN (@d0,@d1,...)
                            for (int i = 0; i < count; i++)
                            {
                                if (i > 0) paramBuilder.Append(", ");
                                string paramName = $"@d{i}";
                                paramBuilder.Append(paramName);
                                long val = Convert.ToInt64(allIds[offset + i]);
                                cmd.Parameters.Add(paramName, SqliteType.Integer).Value = val;
                            }

                            cmd.CommandText = $"DELETE FROM \"{tableName}\" WHERE \"idLocal\" IN ({paramBuilder});";
                            cmd.ExecuteNonQuery();
                        }
                    }

                    tx.Commit();
                }
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(
                    string.Format(Properties.Resources.SqliteRowService_DeleteRows_Error, ex.Message));
            }
        }

        /// <summary>
        /// Deletes all validator links for a given table, based on the provided row IDs.
        /// </summary>
        private Result DeleteRowValidators(
            SqliteConnection connection,
            SqliteTransaction tx,
            string tableName,
            List<int> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return Result.Success();
            }

            try
            {
                // This uses the same 800-per-batch split as DeleteRows; @tn adds one more
                // parameter per statement.
                const int batchSize = 800;
                for (int offset = 0; offset < ids.Count; offset += batchSize)
                {
                    int count = Math.Min(batchSize, ids.Count - offset);
                    StringBuilder paramBuilder = new();

                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.Transaction = tx;
                        cmd.Parameters.AddWithValue("@tn", tableName);

                        // build "@rt0,@rt1,…"
                        for (int i = 0; i < count; i++)
                        {
                            if (i > 0) paramBuilder.Append(", ");
                            string paramName = $"@rt{i}";
                            paramBuilder.Append(paramName);
                            long idValue = Convert.ToInt64(ids[offset + i]);
                            cmd.Parameters.Add(paramName, SqliteType.Integer).Value = idValue;
                        }

                        // Delete by joining on the SQLite rowid of the main table
                        cmd.CommandText =
                            $"DELETE FROM RowValidators " +
                            $"WHERE TableName = @tn " +
                            $"AND RowId IN (SELECT rowid FROM \"{tableName}\" WHERE \"idLocal\" IN ({paramBuilder}));";

                        cmd.ExecuteNonQuery();
                    }
                }
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(
                    string.Format(Properties.Resources.SqliteRowService_DeleteRowValidators_Error, ex.Message));
            }

        }

        /// <summary>
        /// Stores the associations between a given row and its validation results in the RowValidators table.
        /// </summary>
        private Result SaveRowValidators(
            SqliteConnection connection,
            SqliteTransaction tx,
            string? tableName,
            long rowId,
            List<IValidator> rowStatusReasons)
        {
            try
            {
                if (rowStatusReasons == null || rowStatusReasons.Count == 0)
                {
                    return Result.Success();
                }

                foreach (IValidator validator in rowStatusReasons)
                {
                    using (var validatorCommand = connection.CreateCommand())
                    {
                        validatorCommand.Transaction = tx;
                        validatorCommand.CommandText =
                            @"INSERT INTO RowValidators (TableName, RowId, ValidatorId)
                          VALUES (@tn, @rid, @code);";
                        validatorCommand.Parameters.AddWithValue("@tn", tableName!);
                        validatorCommand.Parameters.AddWithValue("@rid", rowId);
                        validatorCommand.Parameters.AddWithValue("@code", validator.Id);
                        validatorCommand.ExecuteNonQuery();
                    }
                }

                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteRowService_SaveRowValidators_Error, ex.Message));
            }
        }

        private Result SaveRowExportErrors(
            SqliteConnection connection,
            SqliteTransaction tx,
            string? tableName,
            long rowId,
            string? exportErrors)
        {
            try
            {
                if (exportErrors == null)
                {
                    return Result.Success();
                }

                using (var exportErrorsCommand = connection.CreateCommand())
                {
                    exportErrorsCommand.Transaction = tx;
                    exportErrorsCommand.CommandText =
                        @"INSERT INTO RowExportErrors (TableName, RowId, message)
                        VALUES (@tn, @rid, @message);";
                    exportErrorsCommand.Parameters.AddWithValue("@tn", tableName!);
                    exportErrorsCommand.Parameters.AddWithValue("@rid", rowId);
                    exportErrorsCommand.Parameters.AddWithValue("@message", exportErrors);
                    exportErrorsCommand.ExecuteNonQuery();
                }

                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteRowService_SaveRowExportErrors_Error, ex.Message));
            }
        }


        /// <summary>
        /// Loads all rows of the given table and returns them in a list.
        /// </summary>
        public Result<List<List<object?>>> LoadTableRows(string tableName)
        {
            try
            {
                using (var connection = SqliteConnectionService.OpenConnection(_connectionString))
                using (var cmd = connection.CreateCommand())
                {
                    // Each table row appears once per matching RowExportErrors entry, because that
                    // join is not grouped. Validator ids are concatenated with "; ". Rows without
                    // links or errors get empty strings instead of null.
                    cmd.CommandText = @"SELECT t.*,
                            COALESCE(rt.Id, '') AS RowStatusReasons,
                            COALESCE(rw.Message, '') AS ExportError
                           FROM """ + tableName + @""" t
                           LEFT JOIN (
                               SELECT RowId, GROUP_CONCAT(ValidatorId, '; ') AS Id
                               FROM RowValidators
                               WHERE TableName = @tn
                               GROUP BY RowId
                           ) rt ON rt.RowId = t.rowid
                       LEFT JOIN RowExportErrors rw ON rw.TableName = @tn AND rw.RowId = t.rowid;";

                    cmd.Parameters.AddWithValue("@tn", tableName);

                    using (var reader = cmd.ExecuteReader())
                    {
                        List<List<object?>> rows = new();

                        while (reader.Read())
                        {
                            List<object?> row = new();

                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                object? value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                row.Add(value);
                            }
                            rows.Add(row);
                        }
                        return Result.Success(rows);
                    }
                }
            }
            catch (Exception ex)
            {
                return Result.Failure<List<List<object?>>>(string.Format(Properties.Resources.SqliteRowService_LoadTableRows_Error, tableName, ex.Message));
            }
        }

        public Result<Dictionary<RowStatus, int>> GetRowCountGroupedByStatus(string tableName)
        {
            try
            {
                using (var connection = SqliteConnectionService.OpenConnection(_connectionString))
                using (var cmd = connection.CreateCommand())
                {
                    // Unlike the other queries, the table name is not quoted here, so a name that
                    // needs quoting fails.
                    cmd.CommandText =
                        $"SELECT RowStatus, COUNT(*) AS Count " +
                        $"FROM {tableName} " +
                        $"GROUP BY RowStatus;";

                    using (var reader = cmd.ExecuteReader())
                    {
                        Dictionary<RowStatus, int> counts = new();
                        while (reader.Read())
                        {
                            // Stored status values are cast to RowStatus without checking. Each
                            // status appears only once because of GROUP BY.
                            RowStatus status = (RowStatus)reader.GetInt32(0);
                            int count = reader.GetInt32(1);
                            counts[status] = count;
                        }
                        return Result.Success(counts);
                    }
                }
            }
            catch (Exception ex)
            {
                return Result.Failure<Dictionary<RowStatus, int>>(string.Format(Properties.Resources.SqliteRowService_GetRowCountGroupedByStatus_Error, ex.Message));
            }
        }

        /// <summary>
        /// Runs the given <paramref name="sql"/> on the specified table, filters rows by RowStatus
        /// (Valid, Warning, NotMapped, ExportedWithWarningNotMapped, and the rows the target rejected before:
        /// ExportedError, ExportedWithWarningError) and returns them as a list of dictionaries.
        /// </summary>
        public Result<List<Dictionary<string, object?>>> GetExportRows(string sql, string tableName)
        {
            try
            {
                // add idLocal RowStatus columns
                string queryWithIdLocal = ApplyIdLocalAndRowStatusColumns(sql, tableName);

                // Apply the row status filter
                string queryWithRowStatusFilter = ApplyRowStatusFilter(queryWithIdLocal, tableName);

                // Execute the query
                var rows = ExecuteSelectRows(queryWithRowStatusFilter);
                return Result.Success(rows);
            }
            catch (Exception ex)
            {
                return Result.Failure<List<Dictionary<string, object?>>>(string.Format(Properties.Resources.SqliteRowService_GetExportRows_Error, tableName, ex.Message));
            }
        }

        private string ApplyIdLocalAndRowStatusColumns(string sql, string tableName)
        {
            // The columns are inserted right after the first "select", matched case-insensitively.
            // If the text contains no "select", IndexOf returns -1 and the insert lands at
            // position 5.
            int insertPos = sql.IndexOf("select", StringComparison.OrdinalIgnoreCase) + "select".Length;
            return sql.Insert(insertPos, $" \"{tableName}\".\"idLocal\", \"{tableName}\".\"RowStatus\", ");
        }

        private string ApplyRowStatusFilter(string sql, string tableName)
        {
            int valid = (int)RowStatus.Valid;
            int warning = (int)RowStatus.Warning;
            int exportedNotMapped = (int)RowStatus.NotMapped;
            int exportedWithWarningNotMapped = (int)RowStatus.ExportedWithWarningNotMapped;
            int exportedError = (int)RowStatus.ExportedError;
            int exportedWithWarningError = (int)RowStatus.ExportedWithWarningError;
            string rowStatusFilter = $"\"{tableName}\".\"RowStatus\" IN ({valid}, {warning}, {exportedNotMapped}, {exportedWithWarningNotMapped}, {exportedError}, {exportedWithWarningError})";

            string finalSql = sql;
            // Only the first "where" found anywhere in the text is used, even inside a name or
            // string. Example: "SELECT a FROM t WHERE x=1" becomes "...WHERE <filter> AND ( x=1)".
            // The original condition is wrapped in parentheses so an OR inside it cannot bypass
            // the filter.
            if (!(sql.IndexOf("where", StringComparison.OrdinalIgnoreCase) < 0))
            {
                int wherePos = sql.IndexOf("where", StringComparison.OrdinalIgnoreCase);
                string part1 = sql.Substring(0, wherePos + 5); // "WHERE"
                string part2 = sql.Substring(wherePos + 5);
                finalSql = $"{part1}{rowStatusFilter} AND ({part2})";
            }
            else
            {
                // Without a WHERE the filter is appended at the end, so sql must not end with
                // ORDER BY, LIMIT or a semicolon.
                finalSql = sql + " WHERE " + rowStatusFilter;
            }

            return finalSql;
        }

        private List<Dictionary<string, object?>> ExecuteSelectRows(string sql)
        {
            var results = new List<Dictionary<string, object?>>();
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            using var cmd = new SqliteCommand(sql, conn);
            using var reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                var row = new Dictionary<string, object?>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string columnName = reader.GetName(i);
                    object? value;
                    if (reader.IsDBNull(i))
                    {
                        value = null;
                    }
                    else
                    {
                        value = reader.GetValue(i);
                    }
                    // Add throws on duplicate column names, such as idLocal when the given sql
                    // already selects it.
                    row.Add(columnName, value);
                }
                results.Add(row);
            }

            return results;
        }


        /// <summary>
        /// Executes a SQL query, using a transaction to guarantee consistent results.
        /// </summary>
        public Result<List<Dictionary<string, object?>>> ExecuteQuery(string query)
        {
            try
            {
                using (var connection = SqliteConnectionService.OpenConnection(_connectionString))
                using (var tx = connection.BeginTransaction())
                using (var cmd = new SqliteCommand(query, connection, tx))
                using (var reader = cmd.ExecuteReader())
                {
                    List<Dictionary<string, object?>> rows = new();
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object?>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string columnName = reader.GetName(i);
                            object? value;
                            if (reader.IsDBNull(i))
                            {
                                value = null;
                            }
                            else
                            {
                                value = reader.GetValue(i);
                            }
                            // Unlike ExecuteSelectRows, a duplicate column name here overwrites
                            // the earlier value.
                            row[columnName] = value;
                        }
                        rows.Add(row);
                    }
                    // The read runs inside the transaction, and committing it only ends the
                    // transaction.
                    tx.Commit();
                    return Result.Success(rows);
                }
            }
            catch (Exception ex)
            {
                return Result.Failure<List<Dictionary<string, object?>>>(
                    string.Format(Properties.Resources.SqliteRowService_ExecuteQuery_Error, query, ex.Message)
                );
            }
        }
    }
}
