/*
 * Turns rows held in the local SQLite store into RowData objects, saves back only the rows whose
 * status or status reasons changed since a snapshot, and reports which tables depend on a given
 * table or are needed by it. Each stored row carries its column values followed by three trailing
 * fields: row status, a semicolon-separated list of validator ids and an export error text. Saving
 * status is a two-step pairing: CreateRowsStatusSnapshot is called before rows change, then
 * SaveRowsStatus is called with that snapshot. The dependency maps are built from the table list
 * on first request, expanded to transitive closures and reused after that.
 */
using CSharpFunctionalExtensions;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Services.Validators;
using SyvaNix.Context;

namespace SyvaNix.Services;

public class TableDataService
{
    /// <summary>
    /// Position of the local id in a row; SaveRowsStatus reads the same column as row[0].
    /// </summary>
    private const int IdLocalIndex = 0;
    private readonly IntegrationContext _integrationContext;

    // słownik dla reguł zależności: TableName : List<DependentTableName>.
    private readonly Dictionary<string, List<TableData>> _dependants = new();

    // słownik dla reguł zależności: TableName : List<PrerequisiteTableName>.
    private readonly Dictionary<string, List<TableData>> _prerequisites = new();

    public TableDataService(IntegrationContext integrationContext)
    {
        _integrationContext = integrationContext;
    }

    public Result<List<RowData>> LoadTableRows(TableData table)
    {
        var rowsResult = _integrationContext.SqliteService.LoadTableRows(table.Name);
        if (rowsResult.IsFailure)
        {
            return Result.Failure<List<RowData>>(rowsResult.Error);
        }
        
        var rows = new List<RowData>();
        var columnCount = table.StructureColumns.Count;
        
        foreach (var rawRow in rowsResult.Value)
        {
            var row = new RowData(columnCount);
            // At most the declared column count is copied, so with 3 columns and a raw row [7,
            // "A", "B", 1, "2;5", ""], the values 7, "A" and "B" are kept and the last three feed
            // the status fields; a shorter raw row gives a shorter RowData.
            for (var i = 0; i < columnCount && i < rawRow.Count; i++)
            {
                row.Add(rawRow[i]);
            }

            row.RowStatus = GetRowStatus(rawRow);
            row.RowStatusReasons = GetRowStatusReasons(table, rawRow);
            row.ExportError = GetExportError(rawRow);
            rows.Add(row);
        }
        
        return Result.Success(rows);
    }

    private RowStatus GetRowStatus(List<object> rawRow)
    {
        // Status is the third field from the end, which is 1 in the example row, and it is cast
        // directly to RowStatus.
        var statusIndex = rawRow.Count - 3;
        var status = Convert.ToInt32(rawRow[statusIndex]);
        
        return (RowStatus)status;
    }
    
    private List<IValidator> GetRowStatusReasons(TableData table, List<object> rawRow)
    {
        var rowStatusReasons = new List<IValidator>();

        var rowStatusReasonsIndex = rawRow.Count - 2;
        var rowStatusReasonsText = rawRow[rowStatusReasonsIndex].ToString();
        if (string.IsNullOrWhiteSpace(rowStatusReasonsText))
        {
            return rowStatusReasons;
        }

        // Each id is parsed as an int and matched to the table's validators; ids with no validator
        // are dropped and repeats are added once, so "2;5;2" with only validator 2 defined gives
        // [2].
        var ids = rowStatusReasonsText.Split(';');
        for (var i = 0; i < ids.Length; i++)
        {
            var id = int.Parse(ids[i]);
            
            var validator = table.Validators.FirstOrDefault(v => v?.Id == id);
            if (validator != null && !rowStatusReasons.Any(r => r.Id == validator.Id))
            {
                rowStatusReasons.Add(validator);
            }
        }
        
        return rowStatusReasons;
    }
    
    private string GetExportError(List<object> rawRow)
    {
        return rawRow[rawRow.Count - 1].ToString();
    }

    public List<(int idLocal, RowStatus status, List<IValidator> reasons)> CreateRowsStatusSnapshot(TableData table)
    {
        var snapshotList = new List<(int, RowStatus, List<IValidator>)>();
        if (table.Rows == null || table.Rows.Count == 0)
        {
            return snapshotList;
        }

        foreach (var row in table.Rows)
        {
            var idLocal = Convert.ToInt32(row[IdLocalIndex]);
            var status = row.RowStatus;
            // The reasons list is copied, so later changes to the row's own list leave the
            // snapshot intact, though the validator objects inside are shared.
            var reasons = new List<IValidator>(row.RowStatusReasons);
            snapshotList.Add((idLocal, status, reasons));
        }

        return snapshotList;
    }

    public Result SaveRowsStatus(TableData table, List<(int idLocal, RowStatus status, List<IValidator> reasons)> snapshot)
    {
        // Wykrywanie zmian statusów
        var snapshotDict = new Dictionary<int, (RowStatus status, List<IValidator> reasons)>();
        // A null or empty snapshot leaves the dictionary empty, so every row is then written back;
        // if an idLocal repeats, the later entry wins.
        if (snapshot != null && snapshot.Count > 0)
        {
            for (var i = 0; i < snapshot.Count; i++)
            {
                snapshotDict[snapshot[i].idLocal] = (snapshot[i].status, snapshot[i].reasons);
            }
        }

        var changedRows = new List<IDictionary<string, object>>();
        foreach (var row in table.Rows)
        {
            var idLocal = Convert.ToInt32(row[0]);

            var statusChanged = false;
            var reasonsChanged = false;

            // A row absent from the snapshot always counts as changed.
            if (snapshotDict.ContainsKey(idLocal))
            {
                var snapshotData = snapshotDict[idLocal];
                statusChanged = row.RowStatus != snapshotData.status;
                reasonsChanged = !AreReasonsEqual(row.RowStatusReasons, snapshotData.reasons);

                if (!statusChanged && !reasonsChanged)
                {
                    continue;
                }
            }

            // Only the id, status and reason list are sent, and UpdateRows receives the validator
            // objects, not their ids.
            var columnNameValues = new Dictionary<string, object>();
            columnNameValues["idLocal"] = idLocal;
            columnNameValues["RowStatus"] = row.RowStatus;
            columnNameValues["RowStatusReasons"] = row.RowStatusReasons;
            changedRows.Add(columnNameValues);
        }

        // When nothing changed, the SQLite store is not called at all.
        if (changedRows.Count == 0)
        {
            return Result.Success();
        }
        
        return _integrationContext.SqliteService.UpdateRows(table, changedRows);
    }
    
    private bool AreReasonsEqual(List<IValidator> current, List<IValidator> previous)
    {
        // Null and empty count as equal; otherwise reasons compare as sets of validator ids,
        // ignoring order, so [2,5] equals [5,2].
        if (current == null || current.Count == 0)
        {
            if (previous == null || previous.Count == 0)
            {
                return true;
            }
        }
        
        if (current == null || previous == null)
        {
            return false;
        }
        if (current.Count != previous.Count)
        {
            return false;
        }
        
        var currentIds = new HashSet<int>(current.Select(r => r.Id));
        var previousIds = new HashSet<int>(previous.Select(r => r.Id));
        
        return currentIds.SetEquals(previousIds);
    }

    public List<TableData> GetDependentTables(List<TableData> tables, TableData table)
    {
        EnsureDependenciesBuilt(tables);

        // A new list is returned on each call, so callers cannot alter the cached map.
        return _dependants.TryGetValue(table.Name, out var dependants)
            ? new List<TableData>(dependants)
            : new List<TableData>();
    }
    
    public List<TableData> GetPrerequisiteTables(List<TableData> tables, TableData table)
    {
        EnsureDependenciesBuilt(tables);
        
        return _prerequisites.TryGetValue(table.Name, out var prerequisites)
            ? new List<TableData>(prerequisites) 
            : new List<TableData>();
    }
    
    /// <summary>
    /// Tworzy słowniki zależności tabel: Prerequisites (do) oraz Dependencies (od).
    /// </summary>
    private void EnsureDependenciesBuilt(List<TableData> tables)
    {
        // After the first build, both maps have entries and the tables argument is ignored, so
        // later changes to the table list or to table statuses are not seen.
        if (_dependants.Count != 0 && _prerequisites.Count != 0)
        {
            return;
        }
        
        // Zbuduj słownik zależności tabel.
        foreach (var table in tables)
        {
            // Pomijaj nieistotne tabele.
            if (table.RequiredTables == null || table.TableStatus == TableStatus.Unavailable)
            {
                continue;
            }
            
            // Przeanalizuj których tabel potrzebuje na swój import
            foreach (var requiredName in table.RequiredTables)
            {
                // Pomijaj puste wartości
                if (string.IsNullOrWhiteSpace(requiredName))
                {
                    continue;
                }

                // Pomiń niepotrzebne tabelki.
                var requiredTable = tables.FirstOrDefault(t => t.Name == requiredName && t.TableStatus != TableStatus.Unavailable);
                // A required name that is unknown, or whose table is unavailable, adds no edge;
                // names match exactly.
                if (requiredTable == null)
                {
                    continue;
                }

                // Wiadomość o potrzebie zimportowania tej tabeli
                if (!_dependants.ContainsKey(requiredTable.Name))
                {
                    _dependants[requiredTable.Name] = new List<TableData>();
                }
                // Each table is kept once even if RequiredTables lists the same name twice.
                if (!_dependants[requiredTable.Name].Contains(table))
                {
                    _dependants[requiredTable.Name].Add(table);
                }
                
                // Wiadomość o tym czego potrzebuje
                if (!_prerequisites.ContainsKey(table.Name))
                {
                    _prerequisites[table.Name] = new List<TableData>();
                }
                if (!_prerequisites[table.Name].Contains(requiredTable))
                {
                    _prerequisites[table.Name].Add(requiredTable);
                }
            }
        }

        // Rozszerz Dependants (kto od nich zależy)
        foreach (var table in new List<string>(_dependants.Keys))
        {
            // If A requires B and B requires C, the direct maps are B:[A], C:[B] and A:[B], B:[C];
            // expansion turns C's dependants into [B, A] and A's prerequisites into [B, C].
            var expanded = new List<TableData>();
            ExpandTableRelations(_dependants, table, new HashSet<string>(), expanded);
            _dependants[table] = expanded;
        }
        
        // Rozszerz Prerequisites (kogo te tabele potrzebują)
        foreach (var table in new List<string>(_prerequisites.Keys))
        {
            var expanded = new List<TableData>();
            ExpandTableRelations(_prerequisites, table, new HashSet<string>(), expanded);
            _prerequisites[table] = expanded;
        }
    }

    private void ExpandTableRelations(Dictionary<string, List<TableData>> tableRelations, string tableName, HashSet<string> visited, List<TableData> expanded)
    {
        // The visited set stops the walk on cycles; if A and B require each other, A's expanded
        // list ends up holding both B and A itself.
        if (visited.Contains(tableName))
        {
            return;
        }
        if (!tableRelations.TryGetValue(tableName, out var relatedTables))
        {
            // A table with no entry is a leaf and adds nothing further.
            return;
        }
        visited.Add(tableName);

        for (var i = 0; i < relatedTables.Count; i++)
        {
            var relatedTable = relatedTables[i];
            // Duplicates are dropped by name, so a table reached along two paths appears once, in
            // depth-first order of first arrival.
            if (!expanded.Any(t => t.Name == relatedTable.Name))
            {
                expanded.Add(relatedTable);
            }
            ExpandTableRelations(tableRelations, relatedTable.Name, visited, expanded);
        }
    }
}
