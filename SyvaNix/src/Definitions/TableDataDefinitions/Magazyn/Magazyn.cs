/*
 * Builds the definition of the MAGAZYN (warehouse) table. First it lays out the columns: the key
 * and firm id come from the initializer, and the rest are appended in the order they should
 * appear. Next it adds two composite unique constraints and the caller's position and required
 * tables. It then attaches an export batch. The batch has a SELECT that copies warehouse rows with
 * the firm id replaced by FIRMA.idExport. It also has one MS SQL command that runs after the copy
 * and updates a user setting row. Each call returns a new, independent TableData.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn;

public class Magazyn
{
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // ID_MAGAZYNU is an auto-incrementing NUMERIC(18,0) key. ID_FIRMY has the same numeric
        // type but is nullable.
        var tableData = new TableData("MAGAZYN", null, "Magazyn")
        {
            StructureColumns =
            {
                new KeyValuePair<string, ColumnType>("ID_MAGAZYNU", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isAutoIncrement: true, isPrimaryKey: true)),
                new KeyValuePair<string, ColumnType>("ID_FIRMY", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true))
            }
        };
        // Add appends to the two initializer columns, so NAZWA becomes the third column. NAZWA
        // (50) and SYMBOL (10) are the first columns with a length limit and no isNullable flag.
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NAZWA", new ColumnType(ColumnDataType.Varchar, length: 50)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("SYMBOL", new ColumnType(ColumnDataType.Varchar, length: 10)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("LOKALIZACJA", new ColumnType(ColumnDataType.Varchar, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("OPIS", new ColumnType(ColumnDataType.Varchar, isNullable: true)));
        // Defaults are written as SQL expressions. Text defaults therefore carry their own quotes,
        // as in 'Praca' here and '' below, while numeric defaults such as 0 are bare.
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("STAN_MAGAZYNU", new ColumnType(ColumnDataType.Varchar, length: 10, isNullable: true, defaultValue: "'Praca'")));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KONTO_FK_MAGAZYNU", new ColumnType(ColumnDataType.Varchar, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KONTO_FK_OPAKOWAN", new ColumnType(ColumnDataType.Varchar, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KONTO_FK_TOWWDRODZE", new ColumnType(ColumnDataType.Varchar, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NAGLOWEK", new ColumnType(ColumnDataType.Varchar, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("MIEJSCE_WYSTAWIENIA", new ColumnType(ColumnDataType.Varchar, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("WYROZNIK_SYNCHRONIZACJI", new ColumnType(ColumnDataType.Varchar, length: 20, defaultValue: "''")));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_RACHUNKU", new ColumnType(ColumnDataType.Varchar, defaultValue: "0")));
        // POLE1 through POLE10 are ten identical nullable VARCHAR(100) columns.
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE1", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE2", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE3", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE4", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE5", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE6", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE7", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE8", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE9", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE10", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
        // The TinyInt columns act as flags that default to 0. NIEAKTYWNY is the only one without
        // isNullable.
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("REMANENT_CZASTKOWY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("WSPOLNA_NUM_INDEKSOW", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("MASKA_I_KATALOG", new ColumnType(ColumnDataType.Varchar, length: 30, isNullable: true, defaultValue: "''")));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("MASKA_I_HANDL", new ColumnType(ColumnDataType.Varchar, length: 30, isNullable: true, defaultValue: "''")));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("WZORZEC_KAT_ART_TREE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NIEAKTYWNY", new ColumnType(ColumnDataType.TinyInt, defaultValue: "0")));
        tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KOSZTOWY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
        
        
        // Each list is one composite constraint. For example, two warehouses may share a SYMBOL
        // under one firm as long as their NAZWA differs.
        tableData.UniqueConstraints.Add(new List<string> { "ID_FIRMY", "SYMBOL", "NAZWA" });
        tableData.UniqueConstraints.Add(new List<string> { "ID_MAGAZYNU", "NAZWA" });
        // This runs after the columns and constraints are in place, so the finished definition
        // carries them along with the position data.
        tableData.ApplyPositionAndRequiredTables(position, requiredTables);
        
        // A new batch replaces any batch already set on tableData.
        tableData.ExportQueryBatch = new ExportQueryBatch();
        // The SELECT lists every column except ID_MAGAZYNU, in the same order as StructureColumns,
        // and fills ID_FIRMY from FIRMA.idExport. Because it is an inner JOIN, a warehouse whose
        // ID_FIRMY is NULL or matches no FIRMA row is not selected. For example, of warehouses
        // with ID_FIRMY 1, NULL and 7, where only firm 1 exists, only the first is copied.
        tableData.ExportQueryBatch.SqlExport.Query = @"SELECT
                FIRMA.idExport AS ID_FIRMY,
                MAGAZYN.NAZWA,
                MAGAZYN.SYMBOL,
                MAGAZYN.LOKALIZACJA,
                MAGAZYN.OPIS,
                MAGAZYN.STAN_MAGAZYNU,
                MAGAZYN.KONTO_FK_MAGAZYNU,
                MAGAZYN.KONTO_FK_OPAKOWAN,
                MAGAZYN.KONTO_FK_TOWWDRODZE,
                MAGAZYN.NAGLOWEK,
                MAGAZYN.MIEJSCE_WYSTAWIENIA,
                MAGAZYN.WYROZNIK_SYNCHRONIZACJI,
                MAGAZYN.ID_RACHUNKU,
                MAGAZYN.POLE1,
                MAGAZYN.POLE2,
                MAGAZYN.POLE3,
                MAGAZYN.POLE4,
                MAGAZYN.POLE5,
                MAGAZYN.POLE6,
                MAGAZYN.POLE7,
                MAGAZYN.POLE8,
                MAGAZYN.POLE9,
                MAGAZYN.POLE10,
                MAGAZYN.REMANENT_CZASTKOWY,
                MAGAZYN.WSPOLNA_NUM_INDEKSOW,
                MAGAZYN.MASKA_I_KATALOG,
                MAGAZYN.MASKA_I_HANDL,
                MAGAZYN.WZORZEC_KAT_ART_TREE,
                MAGAZYN.NIEAKTYWNY,
                MAGAZYN.KOSZTOWY
            FROM MAGAZYN
            JOIN FIRMA ON MAGAZYN.ID_FIRMY = FIRMA.ID_FIRMY";

        // After the copy, position 502 of the newest firm's user settings is set to that firm's
        // warehouse with the lowest id. If it has no warehouse, the subquery yields NULL and
        // WARTOSC is set to NULL.
        tableData.ExportQueryBatch.PostExportSqlQueries =
        [
            new ExportQueryCommand(ExportQuerySource.MsSQL,
                """
                DECLARE @idFirmy NUMERIC(18,0);SET @idFirmy = (SELECT TOP 1 ID_FIRMY FROM FIRMA ORDER BY ID_FIRMY DESC);UPDATE dbo.interuzytkownikpozycja
                            SET WARTOSC = (SELECT TOP 1 ID_MAGAZYNU FROM MAGAZYN WHERE ID_FIRMY = @idFirmy ORDER BY ID_MAGAZYNU ASC) 
                            WHERE ID_POZYCJI = 502 AND ID_FIRMY = @idFirmy;
                """)
        ];
        
        // The post-export command is tagged MsSQL. It picks the firm with ORDER BY ID_FIRMY DESC,
        // so firm ids 1, 2 and 5 give 5. The warehouse subquery then sorts ascending, so
        // warehouses 12 and 9 of that firm give 9.
        return tableData;
    }
}
