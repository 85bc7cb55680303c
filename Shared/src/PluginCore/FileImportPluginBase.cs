/*
 * Base class for plugins that import tables from CSV or DBF files, driven by a list of table
 * definitions given to the constructor. Initialize must be called first, because it stores the log
 * service and creates the CSV processing engine that the CSV path uses. SetTables then sorts the
 * definitions by the position of their matching tables and copies each target column's type onto
 * the definition columns. Execute picks the CSV or DBF path from ConnectionType, except that the
 * FIRMA table under DBF is read through the CSV path. The DBF path reads the rows, lets the table
 * definition rework them, and inserts one converted row at a time.
 */
using Shared.Connections;
using Shared.Connections.Csv;
using Shared.Connections.Dbf;
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using Shared.Parameters;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.Helpers.Processing;
using Shared.PluginCore.TableDefinition;
using Shared.Services.Logging;

namespace Shared.PluginCore;

public abstract class FileImportPluginBase : IFilePlugin
{
    /// <summary>
    /// Lives as long as the plugin instance and is passed to every ProcessRows call, so values one
    /// table definition stores stay visible to the tables processed after it.
    /// </summary>
    private readonly Dictionary<string, object> _importContext = new();
    private ILogService _logService = null!;
    private IList<IFileTableDefinition>? _definitions = null!;
    private CsvProcessingEngine? _processingEngine = null!;
    public abstract string Name { get; }

    public abstract ConnectionType ConnectionType { get; }

    protected FileImportPluginBase(IList<IFileTableDefinition> definitions)
    {
        if (definitions == null)
        {
            throw new ArgumentNullException(nameof(definitions));
        }

        _definitions = definitions;
    }

    /// <summary>
    /// Must run before Execute, ExecuteCsv or ExecuteDbf, since those use _processingEngine and
    /// _logService, which are set only here.
    /// </summary>
    public void Initialize(ILogService logService)
    {
        _logService = logService;
        _processingEngine = new CsvProcessingEngine(logService);
    }

    public void SetTables(List<TableData> tableDataList)
    {
        // Keeps only the tables that have a definition with the same name, compared
        // case-insensitively.
        var tables = tableDataList
        .Where(t => _definitions!.Any(d => string.Equals(d.Name, t.Name, StringComparison.OrdinalIgnoreCase)))
        .ToList();

        // Sorts definitions by the Position of their same-named table, for example tables B at 1
        // and A at 2 give B then A; each definition is expected to have such a table.
        _definitions = _definitions!
        .OrderBy(d =>
        {
            return tables.FirstOrDefault(t => string.Equals(t.Name, d.Name, StringComparison.OrdinalIgnoreCase))!.Position;
        })
        .ToList();

        foreach (var table in tables)
        {
            // Fills in TypeInfo on the definition's column objects, which ExecuteDbf later needs
            // for converting values.
            SetTypeInfo(table);
        }
    }
    public bool CheckExistTable(string tableName)
    {
     return _definitions!.FirstOrDefault(d => string.Equals(d.Name, tableName, StringComparison.OrdinalIgnoreCase)) != null ? true : false;
    }

    public TableData Execute(PluginExecutionContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        // FIRMA handling for DBF
        if ((ConnectionType == ConnectionType.FileDbf) && context.TargetTable.Name.Equals("FIRMA"))
        {
            // FIRMA under DBF is read as CSV: folder, root, table files and separator are copied
            // into a CSV config. The name match above is case-sensitive.
            var dbfConfig = (DbfConnectionConfig)context.ConnectionConfig!;
            var csvConfig = new CsvConnectionConfig
            {
                BaseFolder = dbfConfig.BaseFolder,
                Root = dbfConfig.Root,
                TableFiles = dbfConfig.TableFiles,
                Separator = dbfConfig.Separator
            };

            return ExecuteCsv(csvConfig, context.TargetTable, GetColumns(context.TargetTable.Name));
        }

        switch (ConnectionType)
        {
            case ConnectionType.FileCsv:
                return ExecuteCsv(context.ConnectionConfig as CsvConnectionConfig, context.TargetTable, GetColumns(context.TargetTable.Name));

            case ConnectionType.FileDbf:
                return ExecuteDbf(context, GetColumns(context.TargetTable.Name));

            default:
                throw new NotSupportedException($"Nieobsługiwany typ połączenia: {ConnectionType}");
        }
    }

    public TableData ExecuteCsv(CsvConnectionConfig csvConfig, TableData tableData, List<FileColumnType> columnDefinitions)
    {
        return _processingEngine!.Execute(csvConfig, tableData, columnDefinitions);
    }

    public TableData ExecuteDbf(PluginExecutionContext context, List<FileColumnType> columnDefinitions)
    {
        var tableData = context.TargetTable;
        // Clears old rows so that running again on the same TableData replaces its rows instead of
        // adding to them.
        tableData.Rows.Clear();

        var dbfConfig = (DbfConnectionConfig)context.ConnectionConfig!;

        // Maps each source column name to its position in every row array returned by ImportDbf.
        var columnIndex = DbfConnectionService.ReadColumnIndex(dbfConfig, tableData.Name);
        var lines = DbfConnectionService.ImportDbf(dbfConfig, tableData.Name).ToList();

        // Process specific rows
        var dbfDefinition = _definitions!.OfType<IDbfTableDefinition>().FirstOrDefault(d => string.Equals(d.Name, tableData.Name, StringComparison.OrdinalIgnoreCase));

        if (dbfDefinition != null)
        {
            // Gives the definition a chance to filter, merge or add rows; the default
            // implementation returns the list unchanged.
            lines = dbfDefinition.ProcessRows(lines, columnIndex, columnDefinitions, _importContext);
        }

        // Row numbers start at 1 and are counted after ProcessRows, so in log messages they refer
        // to processed rows, not raw file rows.
        var lineIndex = 0;
        foreach (var columns in lines)
        {
            lineIndex++;
            // A row whose conversion or insert fails is logged and skipped, and the import carries
            // on with the next row.
            try
            {
                var valueMap = BuildDbfValueMap(columns, columnIndex, columnDefinitions, tableData, lineIndex);
                RowInsertHandler.InsertRow(tableData, valueMap, lineIndex);
            }
            catch (Exception exception)
            {
                _logService.AddTableLog(LogLevel.Error, $"Błąd podczas dodawania wiersza {lineIndex}: {exception.Message}", tableData);
            }
        }
        return tableData;
    }

    public List<IFileTableDefinition> GetDefinitions()
    {
        // Returns a new list, so a caller's reordering does not affect the plugin's order; the
        // definition objects themselves are shared.
        return _definitions!.ToList();
    }

    public List<FileColumnType> GetColumns(string tableName)
    {
        // The table name must have a definition; the lookup ignores case.
        return _definitions!.FirstOrDefault(d => string.Equals(d.Name, tableName, StringComparison.OrdinalIgnoreCase))!.Columns;
    }

    /// <summary>
    /// By default no parameters are needed; subclasses override this to declare their own.
    /// </summary>
    public virtual IList<ParameterDefinition> BuildParameterDefinitions(IConnectionConfig connectionConfig)
    {
        return new List<ParameterDefinition>();
    }

    public virtual List<ExportQueryCommand> BuildPostExportCleanupQueries(PluginExecutionContext context)
    {
        return new List<ExportQueryCommand>();
    }
    private Dictionary<string, object?> BuildDbfValueMap(object[] columns, Dictionary<string, int> columnIndex, List<FileColumnType> columnDefinitions, TableData tableData, int lineIndex)
    {
        // Keys are target column names and are matched case-insensitively by later lookups on this
        // map.
        var valueMap = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);

        foreach (var item in columnDefinitions)
        {
            // A source column that is not in the file is logged and left out of the map entirely,
            // which is not the same as storing null.
            if (!columnIndex.TryGetValue(item.ColumnSource, out var index))
            {
                _logService.AddTableLog(LogLevel.Error, "Nie znaleziono kolumny źródłowej '" + item.ColumnSource + "' w pliku DBF.", tableData);
                continue;
            }

            try
            {
                valueMap[item.ColumnTarget] = ReaderDbfHelper.GetValue(columns, index, item.TypeInfo.ColumnDataType);
            }
            catch (Exception ex)
            {
                // Wraps the error with the source and target names, the type and the raw value;
                // ExecuteDbf catches it and logs it against this row.
                throw new Exception(
                    $"Błąd konwersji kolumny '{item.ColumnSource}' -> '{item.ColumnTarget}' " +
                    $"(typ: {item.TypeInfo.ColumnDataType}, wartość: '{columns[index]}'): {ex.Message}", ex);
            }
        }

        return valueMap;
    }
    private void SetTypeInfo(TableData tableData)
    {
        // Matches each definition column to a StructureColumns entry by ColumnTarget, ignoring
        // case; every target column is expected to have an entry.
        foreach (var column in GetColumns(tableData.Name!))
        {
            var typeInfo = tableData.StructureColumns
            .FirstOrDefault(sc => string.Equals(sc.Key, column.ColumnTarget, StringComparison.OrdinalIgnoreCase))!;
            column.TypeInfo = typeInfo.Value;
        }
    }
}
