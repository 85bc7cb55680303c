/*
 * Builds the transfer definition of KATEGORIA_ARTYKULU under MAGAZYN and chains three steps that
 * share one number. A pre-export command on the MS SQL target reads the highest category ID and
 * clears the categories of one firm. The SQLite export then gives every source category a new ID
 * counted up from that highest ID. A post-export update on the target leaves at most one default
 * category per warehouse. The new IDs depend on the maximum read by the first step, so changing
 * that query changes every exported key.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.Kategoria;

/// <summary>
/// Builds the table definition for article categories. Its keys are calculated during export
/// because the target key is not an identity column.
/// </summary>
public class KategoriaArtykulu
{
    /// <summary>
    /// Each call returns a new definition, and position and requiredTables are passed straight to
    /// ApplyPositionAndRequiredTables, which is called before the export batch is attached.
    /// </summary>
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // ID_KATEGORII is a primary key with no auto-increment, so the export must supply every
        // value itself. The unique rules stop one warehouse from holding two categories with the
        // same NAZWA, and stop a SEMAFOR from repeating with the same ID_KATEGORII.
        var tableData = new TableData("KATEGORIA_ARTYKULU", "MAGAZYN", "Magazyn")
        {
            StructureColumns =
            {
                new KeyValuePair<string, ColumnType>("ID_KATEGORII", new ColumnType(ColumnDataType.Varchar, isPrimaryKey: true)),
                new KeyValuePair<string, ColumnType>("ID_MAGAZYNU", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)),
                new KeyValuePair<string, ColumnType>("KOD_VAT", new ColumnType(ColumnDataType.Char, length: 3, isNullable: true)),
                new KeyValuePair<string, ColumnType>("NAZWA", new ColumnType(ColumnDataType.Varchar)),
                new KeyValuePair<string, ColumnType>("NUMER_DZIALU", new ColumnType(ColumnDataType.Integer, isNullable: true)),
                new KeyValuePair<string, ColumnType>("MASKA_I_KATALOG", new ColumnType(ColumnDataType.Varchar, length: 30, isNullable: true)),
                new KeyValuePair<string, ColumnType>("MASKA_I_HANDL", new ColumnType(ColumnDataType.Varchar, length: 30, isNullable: true)),
                new KeyValuePair<string, ColumnType>("ID_DOMYSLNEJ_CENY", new ColumnType(ColumnDataType.Varchar, isNullable: true, defaultValue: "0")),
                new KeyValuePair<string, ColumnType>("SEMAFOR", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)),
                new KeyValuePair<string, ColumnType>("FLAGA_STANU", new ColumnType(ColumnDataType.TinyInt, isNullable: true  , defaultValue: "0")),
                new KeyValuePair<string, ColumnType>("KONTO_FK_KATEGORII", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                new KeyValuePair<string, ColumnType>("KOD_VAT_ZAK", new ColumnType(ColumnDataType.Char, length: 3, isNullable: true)),
                new KeyValuePair<string, ColumnType>("GUID_KATEGORIA", new ColumnType(ColumnDataType.UniqueIdentifier, isNullable: true, defaultValue: "newid()")),
                new KeyValuePair<string, ColumnType>("POLE1", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)),
                new KeyValuePair<string, ColumnType>("POLE2", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)),
                new KeyValuePair<string, ColumnType>("POLE3", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)),
                new KeyValuePair<string, ColumnType>("POLE4", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)),
                new KeyValuePair<string, ColumnType>("POLE5", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)),
                new KeyValuePair<string, ColumnType>("POLE6", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)),
                new KeyValuePair<string, ColumnType>("POLE7", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)),
                new KeyValuePair<string, ColumnType>("POLE8", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)),
                new KeyValuePair<string, ColumnType>("POLE9", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)),
                new KeyValuePair<string, ColumnType>("POLE10", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)),
                new KeyValuePair<string, ColumnType>("DOMYSLNA", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                new KeyValuePair<string, ColumnType>("DOMYSLNY_KOD_JPK", new ColumnType(ColumnDataType.Varchar, length: 255, defaultValue: "''")),
            },
            UniqueConstraints =
            {
                new List<string> { "ID_MAGAZYNU", "NAZWA" }, 
                new List<string> { "SEMAFOR", "ID_KATEGORII" }
            }
        };
        // The order of steps here matters. The pre-export step reads the current maximum before
        // deleting anything, and the export adds row numbers to that maximum.
        tableData.ApplyPositionAndRequiredTables(position, requiredTables);
        // The pre-export command returns ISNULL(MAX(ID_KATEGORII), 0), which is 0 on an empty
        // table. It then deletes only the categories whose warehouse belongs to the FIRMA row with
        // the largest ID_FIRMY, and with no FIRMA rows @idFirmy is null and nothing matches. The
        // export's last argument picks MaxIdKategorii from the first result row for @0.
        // ROW_NUMBER, ordered by the source ID, is added to it, so with a maximum of 40 and source
        // IDs 7, 9 and 12 the new IDs are 41, 42 and 43. The inner join to MAGAZYN drops
        // categories without a matching warehouse.
        tableData.ExportQueryBatch = new ExportQueryBatch
        {
            PreExportSqlQueries =
            [
                
                new ExportQueryCommand(ExportQuerySource.MsSQL,
                    """
                    SELECT ISNULL(MAX(ID_KATEGORII), 0) AS MaxIdKategorii FROM KATEGORIA_ARTYKULU;DECLARE @idFirmy NUMERIC(18,0);SET @idFirmy = (SELECT TOP 1 ID_FIRMY FROM FIRMA ORDER BY ID_FIRMY DESC);DELETE FROM KATEGORIA_ARTYKULU WHERE EXISTS(SELECT 1 FROM MAGAZYN WHERE MAGAZYN.ID_MAGAZYNU = KATEGORIA_ARTYKULU.ID_MAGAZYNU AND ID_FIRMY = @idFirmy)
                    """)
            ],
            SqlExport = new ExportQueryCommand(ExportQuerySource.SQLite,
            @"SELECT
                @0 + ROW_NUMBER() OVER (ORDER BY KATEGORIA_ARTYKULU.ID_KATEGORII) AS ID_KATEGORII,
                MAGAZYN.idExport AS ID_MAGAZYNU,
                KATEGORIA_ARTYKULU.KOD_VAT,
                KATEGORIA_ARTYKULU.NAZWA,
                KATEGORIA_ARTYKULU.NUMER_DZIALU,
                KATEGORIA_ARTYKULU.MASKA_I_KATALOG,
                KATEGORIA_ARTYKULU.MASKA_I_HANDL,
                KATEGORIA_ARTYKULU.ID_DOMYSLNEJ_CENY,
                KATEGORIA_ARTYKULU.SEMAFOR,
                KATEGORIA_ARTYKULU.FLAGA_STANU,
                KATEGORIA_ARTYKULU.KONTO_FK_KATEGORII,
                KATEGORIA_ARTYKULU.KOD_VAT_ZAK,
                KATEGORIA_ARTYKULU.GUID_KATEGORIA,
                KATEGORIA_ARTYKULU.POLE1,
                KATEGORIA_ARTYKULU.POLE2,
                KATEGORIA_ARTYKULU.POLE3,
                KATEGORIA_ARTYKULU.POLE4,
                KATEGORIA_ARTYKULU.POLE5,
                KATEGORIA_ARTYKULU.POLE6,
                KATEGORIA_ARTYKULU.POLE7,
                KATEGORIA_ARTYKULU.POLE8,
                KATEGORIA_ARTYKULU.POLE9,
                KATEGORIA_ARTYKULU.POLE10,
                KATEGORIA_ARTYKULU.DOMYSLNA,
                KATEGORIA_ARTYKULU.DOMYSLNY_KOD_JPK
            FROM KATEGORIA_ARTYKULU
            JOIN MAGAZYN ON MAGAZYN.ID_MAGAZYNU = KATEGORIA_ARTYKULU.ID_MAGAZYNU",
                "[0]['MaxIdKategorii']"),
            PostExportSqlQueries =
            [
                new ExportQueryCommand(ExportQuerySource.MsSQL,
                    """

                                    UPDATE K
                                    SET K.DOMYSLNA = 0
                                    FROM KATEGORIA_ARTYKULU K
                                    JOIN KATEGORIA_ARTYKULU X 
                                        ON X.ID_MAGAZYNU = K.ID_MAGAZYNU
                                        AND X.DOMYSLNA = 1
                                        AND X.ID_KATEGORII > K.ID_KATEGORII
                                    WHERE K.DOMYSLNA = 1
                                ;
                """)
            ]
        };

        // The post-export update clears DOMYSLNA on every default category that has another
        // default with a higher ID_KATEGORII in the same warehouse, so only the highest one stays
        // default. For defaults 41 and 43 in one warehouse, 41 is cleared. The update covers the
        // whole target table, not only the imported rows, and rows with a null ID_MAGAZYNU never
        // match the join.
        return tableData;
    }
}
