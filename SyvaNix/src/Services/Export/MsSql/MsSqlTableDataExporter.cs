using CSharpFunctionalExtensions;
using Microsoft.Data.SqlClient;
using Shared.Connections.MsSql;
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using Shared.Services;
using Shared.Services.Logging;
using System.Data;
using System.Globalization;
using System.Text;
using SyvaNix.Enums;
using SyvaNix.Properties;

namespace SyvaNix.Services.Export.MsSql
{
    /// <summary>
    /// Eksporter danych do MS SQL Server
    /// </summary>
    public class MsSqlTableDataExporter : ITableDataExporter
    {
        #region Private Fields

        /// <summary>
        /// Serwis logowania używany przez eksporter.
        /// </summary>
        private ILogService _logService;

        /// <summary>
        /// Callback służący do zgłaszania postępu przetwarzania wierszy.
        /// </summary>
        private Action<int, int>? _progressReporter;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Ustawia implementację usługi logowania używaną przez eksporter.
        /// </summary>
        /// <param name="logService">Usługa logowania.</param>
        public void SetLogService(ILogService logService)
        {
            _logService = logService;
        }

        /// <summary>
        /// Ustawia callback informujący o postępie przetwarzania wierszy.
        /// </summary>
        /// <param name="progressReporter">Callback przyjmujący numer przetworzonego wiersza i liczbę wszystkich wierszy.</param>
        public void SetProgressReporter(Action<int, int> progressReporter)
        {
            _progressReporter = progressReporter;
        }

        /// <summary>
        /// Eksportuje dane zadaną tabelę do MS SQL
        /// </summary>
        /// <param name="context">Zmienna z danymi do eksportu</param>
        /// <returns></returns>
        public Result<List<ExportedRow>> Export(ExportContext context)
        {
            using SqlConnection connection = MsSqlConnectionService.OpenConnection(context.MsSqlConnectionConfig);
            // Akumulator wyników poszczególnych zapytań eksportu
            List<Dictionary<string, object>> accumulatedResults = [];

            // Wykonywanie zapytań
            var queryBatch = context.ExportTable.ExportQueryBatch;
            if (queryBatch == null)
            {
                return Result.Failure<List<ExportedRow>>("brak definicji zapytań eksportu");
            }

            // Pre-export results go into the accumulator first, so the export query and the insert
            // statements can refer to them by index.
            Result preResult = ExecuteExportQueries(connection, context, queryBatch.PreExportSqlQueries, accumulatedResults);
            if (preResult.IsFailure)
            {
                return Result.Failure<List<ExportedRow>>("w zapytaniu wstępnym " + preResult.Error);
            }

            // Eksport właściwy
            Result<List<ExportedRow>> dataResult = ExecuteExportData(connection, context, queryBatch, accumulatedResults);
            // Only reached when every pre-export query succeeded. Rows are committed one by one
            // inside this call, so a later failure does not undo them.
            if (dataResult.IsFailure)
            {
                return Result.Failure<List<ExportedRow>>("w przetwarzaniu danych - " + dataResult.Error);
            }

            // Zapytania post-eksport
            Result postResult = ExecuteExportQueries(connection, context, queryBatch.PostExportSqlQueries, accumulatedResults);
            // Post-export queries append to the same accumulator, so their indices continue after
            // those of the pre-export queries.
            if (postResult.IsFailure)
            {
                return Result.Failure<List<ExportedRow>>("w zapytaniu końcowym " + postResult.Error);
            }

            // A post-export failure replaces the whole result with a failure, even though the rows
            // were already committed.
            return dataResult;
        }

        /// <summary>
        /// Wykonuje zadaną listę zapytań (pre-export lub post-export) eksportu.
        /// Wyniki poszczególnych zapytań są gromadzone w przekazanej liście <paramref name="accumulatedResults"/>,
        /// tak aby kolejne zapytania oraz właściwy eksport mogły wykorzystać wielokolumnowe wyniki z poprzednich kroków
        /// poprzez parametry w formacie <c>[indeks]['kolumna']</c>.
        /// </summary>
        /// <param name="connection">Połączenie MS SQL używane do wykonania zapytań.</param>
        /// <param name="context">Kontekst eksportu tabeli, potrzebny m.in. dla zapytań uruchamianych wobec SQLite.</param>
        /// <param name="queries">Lista zapytań do wykonania (może być pusta).</param>
        /// <param name="accumulatedResults">Akumulator wyników poszczególnych zapytań eksportu.</param>
        /// <returns>Rezultat operacji — <see cref="Result.Success"/> lub <see cref="Result.Failure"/> z opisem błędu (z numerem zapytania).</returns>
        public Result ExecuteExportQueries(SqlConnection connection, ExportContext context, List<ExportQueryCommand> queries, List<Dictionary<string, object>> accumulatedResults)
        {
            // An empty list adds nothing to the accumulator and returns success.
            if (queries.Count > 0)
            {
                int queryNumber = 0;
                foreach (var exportQueryCommand in queries)
                {
                    // Starts as success with null. A source that is neither MsSql nor Sqlite
                    // therefore leaves a null value, which adds one empty slot below.
                    Result<List<Dictionary<string, object>>> queryResult = Result.Success<List<Dictionary<string, object>>>(null!);

                    // Placeholders are resolved only against earlier results, so a query can refer
                    // to queries before it but never to itself or to later ones.
                    var queryExecutionResult = ProcessQueryParameters(exportQueryCommand.Query, exportQueryCommand.Parameters, accumulatedResults);
                    if (queryExecutionResult.IsFailure)
                    {
                        // queryNumber counts from 0 within this list only, so the number in the
                        // error is relative to the pre- or post-export list.
                        return Result.Failure($"numer {queryNumber} - {queryExecutionResult.Error}");
                    }

                    if(exportQueryCommand.Source == ExportQuerySource.MsSQL)
                    {
                        queryResult = QueryExecutor.ExecuteMsSqlQuery(connection, queryExecutionResult.Value);
                    }
                    else if(exportQueryCommand.Source == ExportQuerySource.SQLite)
                    {
                        queryResult = QueryExecutor.ExecuteSqliteQuery(context, queryExecutionResult.Value);
                    }
                    if(queryResult.IsFailure)
                    {
                        return Result.Failure($"numer {queryNumber} - {queryResult.Error}");
                    }
                    
                    // Dodaj wyniki zapytania do akumulatora
                    if (queryResult.Value is not null && queryResult.Value.Count > 0)
                    {
                        // Each returned row takes its own slot. A query returning 3 rows after an
                        // earlier single-row query fills indices 1, 2 and 3, so later indices
                        // depend on the row counts of earlier queries.
                        accumulatedResults.AddRange(queryResult.Value);
                    }
                    else
                    {
                        // A query with no rows still takes exactly one slot, so the next query's
                        // index moves by one. Referring to this slot later fails with "no
                        // results".
                        accumulatedResults.Add([]); // Pusty słownik dla wyników bez danych
                    }

                    queryNumber++;        
                }
            }

            return Result.Success();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Przetwarza zapytanie, zastępując placeholdery @0, @1... wartościami wskazanymi przez parametry w formacie [indeks]['kolumna']
        /// </summary>
        /// <param name="query">Zapytanie SQL</param>
        /// <param name="parameters">Wyrażenie zawierające parametry</param>
        /// <param name="accumulatedResults">Wyniki poprzednich zapytań</param>
        /// <returns></returns>
        private Result<string> ProcessQueryParameters(string query, string parameters, List<Dictionary<string, object>> accumulatedResults)
        {
            // With no parameters the query text is returned unchanged, even if it contains
            // @0-style text.
            if (string.IsNullOrWhiteSpace(parameters))
            {
                return Result.Success(query);
            }

            // Dzielimy parametry po przecinkach
            var parameterList = parameters.Split(',', StringSplitOptions.RemoveEmptyEntries);

            // Przetwarzamy każdy parametr
            for (int i = 0; i < parameterList.Length; i++)
            {
                string param = parameterList[i].Trim();

                // Parsowanie indeksu wyniku i nazwy kolumny
                var parseResult = ParseParameterValue(param, accumulatedResults);
                if (parseResult.IsFailure)
                {
                    return Result.Failure<string>(parseResult.Error);
                }

                // Zastępowanie placeholdera w zapytaniu wartością
                string placeholder = "@" + i;  // zastępujemy indeks
                // The value is written into the SQL text as a literal, not bound as a command
                // parameter, so its textual form becomes part of the statement.
                string sqlValue = FormatValueForSql(parseResult.Value);
                query = query.Replace(placeholder, sqlValue);
            }

            return Result.Success(query);
        }

        /// <summary>
        /// Parsuje parametr w formacie [indeks]['kolumna'], zwraca wartość odpowiadającej kolumny z odpowiedniego wyniku
        /// </summary>
        private Result<object> ParseParameterValue(string parameterDefinition, List<Dictionary<string, object>> accumulatedResults)
        {
            // Sprawdzamy czy parametr zawiera indeks w nawiasach, np. [2]
            int bracketOpenRangeIndex = parameterDefinition.IndexOf('[');
            // Only the first '[' and the first ']' are used for the index, so the index must come
            // before the column part.
            int bracketCloseRangeIndex = parameterDefinition.IndexOf(']');

            if (bracketOpenRangeIndex == -1 || bracketCloseRangeIndex == -1)
            {
                return Result.Failure<object>("nieprawidłowy format parametru: " + parameterDefinition);
            }

            // Wyciągamy indeks wyniku
            string indexStr = parameterDefinition[(bracketOpenRangeIndex + 1)..bracketCloseRangeIndex];
            // Anything between the first brackets that int.TryParse rejects, such as a quoted
            // name, fails here.
            if (!int.TryParse(indexStr, out int resultIndex))
            {
                return Result.Failure<object>("nieprawidłowy indeks w parametrze: " + parameterDefinition);
            }

            // Sprawdzamy, czy indeks jest prawidłowy
            if (resultIndex < 0 || resultIndex >= accumulatedResults.Count)
            {
                // With 3 accumulated results the valid range is 0-2. With none, the message reads
                // "(0--1)".
                return Result.Failure<object>($"indeks {resultIndex} wykracza poza zakres wyników (0-{accumulatedResults.Count - 1})");
            }

            // Szukamy nazwy kolumny
            int bracketOpenColumnIndex = parameterDefinition.IndexOf('[', bracketCloseRangeIndex);
            // The column brackets are searched only after the index's closing bracket.
            int bracketCloseColumnIndex = bracketOpenColumnIndex == -1 ? -1 : parameterDefinition.IndexOf(']', bracketOpenColumnIndex);

            if (bracketOpenColumnIndex == -1 || bracketCloseColumnIndex == -1)
            {
                return Result.Failure<object>("brak definicji kolumny w parametrze: " + parameterDefinition);
            }

            // Drops one character after '[' and one before ']', which are meant to be the quotes:
            // in "[2]['Id']" the name is Id. Without quotes, the first and last letters of the
            // name are cut off instead.
            string columnName = parameterDefinition[(bracketOpenColumnIndex + 2)..(bracketCloseColumnIndex - 1)];

            // Ustalenie rezultatu
            var provider = accumulatedResults[resultIndex];
            // An empty slot, added for a query without rows, is reported here rather than as a
            // missing column.
            if (provider is null || provider.Count == 0)
            {
                return Result.Failure<object>($"brak wyników z zapytania o indeksie {resultIndex}");
            }

            // Sprawdzamy istnienie kolumny w wyniku
            if (!provider.ContainsKey(columnName))
            {
                return Result.Failure<object>($"kolumna '{columnName}' nie istnieje w wyniku o indeksie {resultIndex}");
            }

            // Zwracamy odpowiednią kolumnę do podstawienia
            return Result.Success<object>(provider[columnName]);
        }

        /// <summary>
        /// Formatuje wartość do użycia w zapytaniu SQL
        /// </summary>
        /// <param name="value">Wartość do sformatowania</param>
        /// <returns>Sformatowana wartość do użycia w zapytaniu SQL</returns>
        private string FormatValueForSql(object? value)
        {
            // Jeśli wartość jest nullem lub DBNull, zwróćmy słowo kluczowe NULL
            if (value == null || value == DBNull.Value)
            {
                // Returned without quotes, so the placeholder becomes the SQL keyword NULL.
                return "NULL";
            }

            // Obsługa różnych typów danych
            switch (value)
            {
                // Doubling the apostrophes keeps a value like O'Brien inside one literal:
                // 'O''Brien'.
                case string strValue:
                    // Ujęcie w apostrofy i escape apostrofów wewnątrz stringa
                    return $"'{strValue.Replace("'", "''")}'";

                case DateTime dateTimeValue:
                    // Format daty dla SQL Server
                    return $"'{dateTimeValue.ToString("yyyy-MM-dd HH:mm:ss.fff")}'";

                case bool boolValue:
                    // true and false become 1 and 0, without quotes.
                    return boolValue ? "1" : "0"; // Bity w SQL Server

                case Guid guidValue:
                    return $"'{guidValue.ToString()}'";

                default:
                    // Numbers use the invariant culture, so a decimal like 1.5 comes out as "1.5"
                    // under a comma-decimal culture too.
                    return Convert.ToString(value, CultureInfo.InvariantCulture); // Dla liczb i innych bezpiecznych typów
            }
        }

        /// <summary>
        /// Eksport danych
        /// </summary>
        /// <param name="context"></param>
        /// <param name="batch"></param>
        /// <param name="accumulatedResults"></param>
        /// <returns></returns>
        private Result<List<ExportedRow>> ExecuteExportData(SqlConnection connection, ExportContext context, ExportQueryBatch batch, List<Dictionary<string, object>> accumulatedResults)
        {
            TableData tableData = context.ExportTable;
            List<ExportedRow> exportedRows = [];

            // dopisanie parametrów do pobrania rekordów
            var rowsToExportResult = ProcessQueryParameters(batch.SqlExport.Query, batch.SqlExport.Parameters, accumulatedResults);
            if (rowsToExportResult.IsFailure)
            {
                return Result.Failure<List<ExportedRow>>(rowsToExportResult.Error);
            }

            // pobieranie danych do eksportu
            var rowsResult = GetRowsToExport(context, rowsToExportResult.Value);
            if (rowsResult.IsFailure)
            {
                return Result.Failure<List<ExportedRow>>(rowsResult.Error);
            }
            // No rows to send means no columns can be built from a first row, so an empty list
            // counts as success.
            if (rowsResult.Value == null || rowsResult.Value.Count == 0)
            {
                return exportedRows;
            }

            // Columns are taken from the first row only. Every later row must have the same keys,
            // or ExportSingleRow throws for it.
            var exportColumnsResult = BuildExportColumns(tableData, rowsResult.Value[0]);
            if (exportColumnsResult.IsFailure)
            {
                return Result.Failure<List<ExportedRow>>(exportColumnsResult.Error);
            }
            // If the first row holds only system columns, nothing is inserted and the result is an
            // empty success.
            if (exportColumnsResult.Value.Count == 0)
            {
                return exportedRows;
            }

            // sortowanie po kluczu głównym, gdy nie jest autoinkrementowany
            if (!tableData.StructureColumns.First(x => x.Key == tableData.StructureColumns.First(x => x.Value.IsPrimaryKey && x.Key.ToLower() != nameof(ExportedRow.IdLocal).ToLower() && x.Key.ToLower() != nameof(ExportedRow.IdExport).ToLower()).Key.ToString()).Value.IsAutoIncrement)
            {
                // The primary key is the first key column other than IdLocal and IdExport; First
                // throws if there is none. Rows are ordered by it only when it is not an identity
                // column, so that the later "TOP 1 ... DESC" lookup runs in key order.
                rowsResult = rowsResult.Value.OrderBy(row => row[tableData.StructureColumns.First(x => x.Value.IsPrimaryKey && x.Key.ToLower() != nameof(ExportedRow.IdLocal).ToLower() && x.Key.ToLower() != nameof(ExportedRow.IdExport).ToLower()).Key.ToString()]).ToList();
            }

            Result<string> sqlResult;
            // A custom insert query takes precedence, then INSERT ... SELECT ... WHERE, then the
            // plain generated INSERT. Only the generated forms use the @pN parameters by column
            // position.
            if (!tableData.ExportQueryBatch.SqlExportInsert.Query.Equals(string.Empty))
            {
                sqlResult = ProcessQueryParameters(tableData.ExportQueryBatch.SqlExportInsert.Query, tableData.ExportQueryBatch.SqlExportInsert.Parameters, accumulatedResults);
            }
            else if (!tableData.ExportQueryBatch.SqlExportInsertWhere.Query.Equals(string.Empty))
            {
                sqlResult = BuildInsertWhereSql(tableData, exportColumnsResult.Value, accumulatedResults);
            }
            else
            {
                sqlResult = BuildInsertSql(tableData.Name, exportColumnsResult.Value);
            }
            if(sqlResult.IsFailure)
            {
                return Result.Failure<List<ExportedRow>>(sqlResult.Error);
            }

            // eksport - co wiersz zrób komendę i eksportuj
            _progressReporter?.Invoke(0, rowsResult.Value.Count);
            for (int i = 0; i < rowsResult.Value.Count; i++)
            {
                // każdy wiersz oddzielna transakcja - w razie błędu rollback
                using var transaction = connection.BeginTransaction();
                // A new command and transaction for each row, so a failed row rolls back alone and
                // earlier commits stay.
                using var cmd = connection.CreateCommand();
                cmd.Transaction = transaction;
                cmd.CommandText = sqlResult.Value;
                try
                {
                    // Parameters are recreated for every command because each row gets a new
                    // SqlCommand.
                    PrepareParameters(cmd, exportColumnsResult.Value, tableData);
                    // ExportSingleRow catches its own exceptions and returns an Error row. The
                    // catch below only handles exceptions from PrepareParameters, from status
                    // mapping or from Commit, and in that case no ExportedRow is added for the
                    // row.
                    exportedRows.Add(ExportSingleRow(cmd, exportColumnsResult.Value, tableData, rowsResult.Value[i]));
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    _logService.AddTableLog(LogLevel.Error, string.Format(Resources.MsSqlTableDataExporter_ExportSingleRow_Error, tableData.Name, $"{ex.GetType().Name}: {ex.Message}"), tableData, false);
                    try
                    {
                        // A rollback failure is swallowed so the loop continues with the next row.
                        transaction.Rollback();
                    }
                    catch { /* ignore rollback failure */ }
                }

                // Reported after every row, whether it succeeded or not, so the final call is
                // always (total, total).
                _progressReporter?.Invoke(i + 1, rowsResult.Value.Count);
            }

            // May hold fewer entries than the source rows when a row failed outside
            // ExportSingleRow.
            return exportedRows;
        }

        /// <summary>
        /// Pobiera wiersze z SQLite, które mają zostać wyeksportowane do MS SQL
        /// </summary>
        /// <param name="context">Kontekst eksportu tabeli</param>
        /// <param name="sqlExport">Zapytanie pobierające wiersze SQLite do eksportu</param>
        /// <returns>Rezultat zawierający listę wierszy lub błąd</returns>
        private Result<List<Dictionary<string, object>>> GetRowsToExport(ExportContext context, string sqlExport)
        {
            // The table name is passed along with the already resolved query.
            var rowsResult = context.SqliteService.GetExportRows(sqlExport, context.ExportTable.Name);
            if (rowsResult.IsFailure)
            {
                return Result.Failure<List<Dictionary<string, object>>>(rowsResult.Error);
            }
            return rowsResult;
        }

        /// <summary>
        /// Buduje listę kolumn eksportu na podstawie definicji tabeli i pierwszego wiersza z SQLite,
        /// wykluczając kolumny systemowe - idLocal oraz RowStatus
        /// </summary>
        /// <param name="tableData">Definicja tabeli eksportu</param>
        /// <param name="firstRow">Pierwszy wiersz z SQLite służący do określenia dostępnych kolumn</param>
        /// <returns>Lista kolumn eksportu lub błąd, jeżeli kolumna z SQL nie istnieje w definicji tabeli</returns>
        private Result<List<string>> BuildExportColumns(TableData tableData, Dictionary<string, object> firstRow)
        {
            List<string> columns = [];
            foreach (var name in firstRow.Keys)
            {
                // These names are compared case-sensitively, so "IdLocal" written differently
                // would be treated as a data column.
                if (name == "idLocal" || name == "RowStatus")
                {
                    continue;
                }
                // Any other column must exist in the table definition, otherwise the whole export
                // fails before any insert.
                if (!tableData.StructureColumns.Any(c => c.Key == name))
                {
                    return Result.Failure<List<string>>($"kolumna {name} z SQL nie istnieje w definicji tabeli");
                }
                columns.Add(name);
            }
            return Result.Success(columns);
        }

        /// <summary>
        /// Buduje zapytanie SQL INSERT INTO dla podanej tabeli i listy kolumn
        /// </summary>
        /// <param name="tableName">Nazwa tabeli docelowej</param>
        /// <param name="exportColumns">Lista kolumn do wstawienia</param>
        /// <returns>Rezultat zawierający zapytanie INSERT INTO</returns>
        private Result<string> BuildInsertSql(string tableName, List<string> exportColumns)
        {
            var sql = new StringBuilder();
            sql.Append("INSERT INTO [");
            sql.Append(tableName);
            sql.Append("] (");
            for (int i = 0; i < exportColumns.Count; i++)
            {
                if (i > 0)
                {
                    sql.Append(", ");
                }
                sql.Append('[');
                sql.Append(exportColumns[i]);
                sql.Append(']');
            }
            sql.Append(") VALUES (");
            for (int i = 0; i < exportColumns.Count; i++)
            {
                if (i > 0)
                {
                    sql.Append(", ");
                }
                // Parameters are numbered by column position: the third column binds to @p2,
                // matching PrepareParameters.
                sql.Append("@p");
                sql.Append(i);
            }
            sql.Append(')');
            return Result.Success(sql.ToString());
        }

        /// <summary>
        /// Buduje zapytanie SQL INSERT INTO ... SELECT ... WHERE ...
        /// </summary>
        /// <param name="table">Definicja tabeli eksportu</param>
        /// <param name="exportColumns">Lista kolumn do wstawienia</param>
        /// <param name="accumulatedResults">Wyniki poprzednich zapytań służące do podstawienia parametrów</param>
        /// <returns>Rezultat zawierający przygotowane zapytanie lub informację o błędzie</returns>
        private Result<string> BuildInsertWhereSql(TableData table, List<string> exportColumns, List<Dictionary<string, object>> accumulatedResults)
        {
            var sql = new StringBuilder();
            sql.Append("INSERT INTO [");
            sql.Append(table.Name);
            sql.Append("] (");
            for (int i = 0; i < exportColumns.Count; i++)
            {
                if (i > 0)
                {
                    sql.Append(", ");
                }
                sql.Append('[');
                sql.Append(exportColumns[i]);
                sql.Append(']');
            }
            // SELECT without FROM: the WHERE clause decides whether the single row of parameter
            // values is inserted, and a row not inserted is later marked FilteredOut.
            sql.Append(") SELECT ");
            for (int i = 0; i < exportColumns.Count; i++)
            {
                if (i > 0)
                {
                    sql.Append(", ");
                }
                sql.Append("@p");
                sql.Append(i);
            }
            // The WHERE text is resolved once for all rows, so only accumulated results are
            // available to it, not values of the current row.
            var whereResult = ProcessQueryParameters(table.ExportQueryBatch.SqlExportInsertWhere.Query, table.ExportQueryBatch.SqlExportInsertWhere.Parameters, accumulatedResults);
            if (whereResult.IsFailure)
            {
                return Result.Failure<string>(whereResult.Error);
            }
            sql.Append(" WHERE ");
            sql.Append(whereResult.Value);
            return Result.Success(sql.ToString());
        }

        /// <summary>
        /// Przygotowuje parametry zapytania SQL dla zadanych kolumn eksportu na podstawie definicji tabeli
        /// </summary>
        /// <param name="cmd">Komenda SQL, do której zostaną dodane parametry</param>
        /// <param name="exportColumns">Lista kolumn eksportu</param>
        /// <param name="tableData">Definicja tabeli eksportu</param>
        private void PrepareParameters(SqlCommand cmd, List<string> exportColumns, TableData tableData)
        {
            for (int i = 0; i < exportColumns.Count; i++)
            {
                string columnName = exportColumns[i];
                // Throws if the column is missing from the definition; BuildExportColumns has
                // already checked that.
                var column = tableData.StructureColumns.First(c => c.Key == columnName).Value;
                var param = cmd.Parameters.Add("@p" + i, MapToSqlDbType(column));
                // Dla Numeric/Decimal dopasuj Precision/Scale
                if (column.ColumnDataType == ColumnDataType.Decimal || column.ColumnDataType == ColumnDataType.Numeric)
                {
                    // The values are cast to byte, so anything above 255 wraps.
                    if (column.Precision.HasValue) param.Precision = (byte)column.Precision.Value;
                    if (column.Scale.HasValue) param.Scale = (byte)column.Scale.Value;
                }
                // Dla NVarChar ustaw rozmiar, jeżeli dostępny (np. NVARCHAR(50))
                if (column.ColumnDataType == ColumnDataType.Varchar || column.ColumnDataType == ColumnDataType.Char)
                {
                    // Length 0 or less, for example for MAX columns, leaves the size unset.
                    if (column.Length.HasValue)
                    {
                        int size = column.Length.Value;
                        if (size > 0) param.Size = size;
                    }
                }
                // A placeholder only; ExportSingleRow sets the real value for each row.
                param.Value = DBNull.Value;
            }
        }

        /// <summary>
        /// Eksportuje pojedynczy wiersz danych do MS SQL, zwracając informacje o eksporcie wiersza
        /// </summary>
        /// <param name="cmd">Komenda SQL do wykonania</param>
        /// <param name="exportColumns">Lista kolumn eksportowanych</param>
        /// <param name="tableData">Definicja tabeli eksportu</param>
        /// <param name="sourceRow">Wiersz źródłowy z SQLite</param>
        /// <returns>Rezultat eksportu wiersza</returns>
        private ExportedRow ExportSingleRow(SqlCommand cmd, List<string> exportColumns, TableData tableData, Dictionary<string, object> sourceRow)
        {
            long mssqlId = 0;
            ExportResult exportResult = ExportResult.Success;
            string? errorMessage = null;

            try
            {
                // The same primary-key rule as the sort in ExecuteExportData. It is looked up
                // inside the try, so a missing key is recorded as an Error row.
                string primaryKeyName = tableData.StructureColumns.First(x => x.Value.IsPrimaryKey && x.Key.ToLower() != nameof(ExportedRow.IdLocal).ToLower() && x.Key.ToLower() != nameof(ExportedRow.IdExport).ToLower()).Key.ToString();
                bool autoincrement = tableData.StructureColumns.First(x => x.Key == primaryKeyName).Value.IsAutoIncrement;

                for (int i = 0; i < exportColumns.Count; i++)
                {
                    string colName = exportColumns[i];

                    // Rows must carry every column of the first row; a missing one marks this row
                    // as Error.
                    if (!sourceRow.ContainsKey(colName))
                    {
                        throw new InvalidOperationException($"Brak kolumny '{colName}' w danych wejściowych.");
                    }

                    object value = sourceRow[colName];

                    // Jednoznaczne ustawienie NULL dla SQL Server
                    if (value == null)
                    {
                        // Null from SQLite must become DBNull; a null Value would leave the
                        // parameter unsupplied.
                        cmd.Parameters[i].Value = DBNull.Value;
                        continue;
                    }

                    // Specjalne przetwarzanie dla kolumn GUID
                    if (tableData.StructureColumns.First(x => x.Key == colName).Value.ColumnDataType == ColumnDataType.UniqueIdentifier)
                    {
                        // GUIDs stored as text in SQLite, with or without braces, are parsed into
                        // Guid so they bind as uniqueidentifier.
                        if (value is string stringGuid)
                        {
                            value = ParseGuidFromString(stringGuid);
                        }
                        else if (value is not Guid)
                        {
                            throw new InvalidCastException($"Wartość kolumny GUID ma nieoczekiwany typ.");
                        }
                    }

                    cmd.Parameters[i].Value = value ?? DBNull.Value;
                }

                // Gotowe zapytanie o wartość wstawionego klucza
                if(autoincrement)
                {
                    // SCOPE_IDENTITY returns NULL when the insert added no row, for example when
                    // the WHERE filtered it out.
                    cmd.CommandText += ";SELECT SCOPE_IDENTITY();";
                }
                else
                {
                    // Without an identity column, the key is taken from the row's own key parameter,
                    // or else the highest key in the table, and only when a row was inserted.
                    int pkIndex = exportColumns.IndexOf(primaryKeyName);
                    cmd.CommandText += pkIndex >= 0
                        ? $";IF @@ROWCOUNT > 0 SELECT @p{pkIndex};"
                        : $";IF @@ROWCOUNT > 0 SELECT TOP 1 {primaryKeyName} FROM {tableData.Name} ORDER BY {primaryKeyName} DESC;";
                }

                // The INSERT returns no result set, so the scalar comes from the trailing SELECT.
                object? insertedIdObj = cmd.ExecuteScalar();

                // Jeśli wynik nie jest DBNull i jest to poprawna wartość
                if (insertedIdObj != null && insertedIdObj != DBNull.Value)
                {
                    // Nowe MSSQL ID wyeksportowanego wiersza
                    mssqlId = Convert.ToInt64(insertedIdObj);
                }
                else
                {
                    // No key returned means nothing was inserted, which is treated as filtered
                    // out, not as an error.
                    exportResult = ExportResult.FilteredOut;
                }
            }
            catch (Exception ex)
            {
                // Zbieramy informację o wyjątku
                errorMessage = $"{ex.GetType().Name}: {ex.Message}";

                // Zapisujemy wyjątek w logach
                _logService.AddTableLog(LogLevel.Error, string.Format(Resources.MsSqlTableDataExporter_ExportSingleRow_Error,tableData.Name, errorMessage), tableData, false);

                // The exception is kept in the row instead of being rethrown; the outer loop still
                // commits the transaction.
                exportResult = ExportResult.Error;
            }


            // Zwrócenie wyniku eksportu
            object localId = sourceRow["idLocal"];
            // SQLite returns integers as long, so the value is unboxed as long before the enum
            // cast. Any other stored type throws here.
            RowStatus newStatus = MapExportResultStatus((RowStatus)(long)sourceRow[nameof(ExportedRow.RowStatus)], exportResult);

            // A key of 0 is treated as "no key", so IdExport stays null for filtered-out and
            // failed rows.
            return new ExportedRow()
            {
                IdLocal = localId,
                IdExport = mssqlId == 0 ? null : mssqlId,
                RowStatus = newStatus,
                ExportError = errorMessage
            };
        }

        /// <summary>
        /// Parsuje wartość GUID ze stringa w formacie z nawiasami i myślnikami
        /// </summary>
        /// <param name="value">String zawierający wartość GUID w formacie {DC962FFB-9938-4ED6-87E0-F19E47BE7F43}</param>
        /// <returns>Obiekt Guid odpowiadający podanej wartości</returns>
        /// <exception cref="InvalidCastException">Rzucany, gdy nie można przekonwertować stringa na GUID</exception>
        private Guid ParseGuidFromString(string value)
        {
            // Usunięcie białych znaków z początku i końca
            string cleanedGuid = value.Trim();

            // TryParse accepts the plain, braced and parenthesised formats.
            if (Guid.TryParse(cleanedGuid, out Guid parsedGuid))
            {
                return parsedGuid;
            }

            throw new InvalidCastException($"Nie można przekonwertować wartości GUID: {cleanedGuid}");
        }

        /// <summary>
        /// Mapuje status wiersza (wejściowy) oraz wynik exportu wiersza na status końcowy
        /// </summary>
        /// <param name="inputStatus">Wejściowy status wiersza</param>
        /// <param name="exportResult">Wynik exportu wiersza (Success, FilteredOut, Error)</param>
        /// <returns>Końcowy status wiersza</returns>
        private RowStatus MapExportResultStatus(RowStatus inputStatus, ExportResult exportResult)
        {
            // Jeśli wiersz został odfiltrowany
            if (exportResult == ExportResult.FilteredOut)
            {
                // Dla wierszy z ostrzeżeniem, mapujemy na ExportedWithWarningFilteredOut
                if (inputStatus == RowStatus.Warning || inputStatus == RowStatus.ExportedWithWarningNotMapped || inputStatus == RowStatus.ExportedWithWarningError)
                {
                    return RowStatus.ExportedWithWarningFilteredOut;
                }
                // Dla pozostałych, mapujemy na ExportedFilteredOut
                else
                {
                    return RowStatus.ExportedFilteredOut;
                }
            }

            // Dla wierszy z ostrzeżeniem (również wcześniej niepowiązanych lub odrzuconych)
            if (inputStatus == RowStatus.Warning || inputStatus == RowStatus.ExportedWithWarningNotMapped || inputStatus == RowStatus.ExportedWithWarningError)
            {
                return exportResult == ExportResult.Success ? RowStatus.ExportedWithWarning : RowStatus.ExportedWithWarningError;
            }

            // Dla pozostałych wierszy - Exported jeśli udało się wyeksportować, ExportedError jeśli nie
            return exportResult == ExportResult.Success ? RowStatus.Exported : RowStatus.ExportedError;
        }

        /// <summary>
        /// Map ColumnType.ColumnDataType to System.Data.SqlDbType
        /// </summary>
        /// <param name="columnType">Column type definition from TableData.StructureColumns</param>
        /// <returns>Corresponding SqlDbType</returns>
        /// <exception cref="InvalidOperationException">Thrown when column type is not supported</exception>
        private SqlDbType MapToSqlDbType(ColumnType columnType)
        {
            switch (columnType.ColumnDataType)
            {
                case ColumnDataType.Binary:
                case ColumnDataType.Image:
                    return SqlDbType.VarBinary;

                case ColumnDataType.Bit:
                    return SqlDbType.Bit;

                case ColumnDataType.Char:
                    // Char is sent as NChar, so values are transmitted as Unicode.
                    return SqlDbType.NChar;

                case ColumnDataType.Varchar:
                    return SqlDbType.NVarChar;

                case ColumnDataType.DateTime:
                    return SqlDbType.DateTime;

                case ColumnDataType.Numeric:
                case ColumnDataType.Decimal:
                    return SqlDbType.Decimal;

                case ColumnDataType.Integer:
                    return SqlDbType.Int;

                case ColumnDataType.SmallInt:
                    return SqlDbType.SmallInt;

                case ColumnDataType.TinyInt:
                    return SqlDbType.TinyInt;

                // Mapowanie GUID wymaga specjalnego podejścia w SQL Server
                case ColumnDataType.UniqueIdentifier:
                    return SqlDbType.UniqueIdentifier;

                default:
                    // Only reached from PrepareParameters, so one unsupported column fails that
                    // row before ExportSingleRow runs.
                    throw new InvalidOperationException($"Nieobsługiwany typ kolumny: {columnType.ColumnDataType.ToString()}");
            }
        }

        #endregion Private Methods
    }
}
