/*
 * Base class for plugins that import tables from SQL Server. Each table definition supplies a
 * SELECT statement and a row mapper. Execute finds the definition for the target table by name,
 * ignoring case. It then runs the query with the context parameters and lets the definition turn
 * each reader row into a row of the target table.
 */
using Microsoft.Data.SqlClient;
using Shared.Connections;
using Shared.Connections.MsSql;
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Parameters;
using Shared.PluginCore.TableDefinition;
using Shared.Services.Logging;

namespace Shared.PluginCore;

public abstract class MsSqlImportPluginBase : IPlugin
{
    private ILogService _logService = null!;
    private IList<ISqlTableDefinition>? _definitions = null!;

    public abstract string Name { get; }

    public Enums.ConnectionType ConnectionType
    {
        get { return Enums.ConnectionType.MsSql; }
    }

    protected MsSqlImportPluginBase(IList<ISqlTableDefinition> definitions)
    {
        if (definitions == null)
        {
            throw new ArgumentNullException(nameof(definitions));
        }

        _definitions = definitions;
    }

    public void Initialize(ILogService logService)
    {
        _logService = logService;
    }

    public bool CheckExistTable(string tableName)
    {
        return _definitions!.FirstOrDefault(d => string.Equals(d.Name, tableName, StringComparison.OrdinalIgnoreCase)) != null ? true : false;
    }

    public TableData Execute(PluginExecutionContext context)
    {
        if (context == null) { throw new ArgumentNullException(nameof(context)); };

        TableData tableData = context.TargetTable;

        ISqlTableDefinition? definition = _definitions!.FirstOrDefault(d => string.Equals(d.Name, tableData.Name, StringComparison.OrdinalIgnoreCase));

        // An unknown table returns null and leaves the existing rows untouched, so callers must
        // check the result.
        if (definition == null) return null!;

        // Rows are cleared only after a definition is found, so the table holds only the rows from
        // this query.
        tableData.Rows.Clear();

        // The using block disposes the reader once every row has been read, or when MapRow throws.
        using (SqlDataReader reader = MsSqlConnectionService.ExecuteQuery((MsSqlConnectionConfig)context.ConnectionConfig!, definition.SelectSql, context.Parameters))
        {
            while (reader.Read())
            {
                // The definition reads the current reader row and adds the result to tableData.
                definition.MapRow(reader, tableData);
            }
        }

        return tableData!;
    }
    /// <summary>
    /// Buduje listę definicji parametrów potrzebnych do wykonania operacji zapisu w systemie docelowym.
    /// </summary>
    /// <param name="connectionConfig">Konfiguracja połączenia.</param>
    /// <returns>Kolekcja definicji parametrów.</returns>
    public virtual IList<ParameterDefinition> BuildParameterDefinitions(IConnectionConfig connectionConfig)
    {
        return new List<ParameterDefinition>();
    }
    
    /// <summary>
    /// Zwraca zapytania, które mają być wykonane po eksporcie.
    /// </summary>
    /// <param name="context">Kontekst wykonania</param>
    /// <returns>Lista zapytań do wykonania po eksporcie</returns>
    public virtual List<ExportQueryCommand> BuildPostExportCleanupQueries(PluginExecutionContext context)
    {
        return new List<ExportQueryCommand>();
    }   
}
