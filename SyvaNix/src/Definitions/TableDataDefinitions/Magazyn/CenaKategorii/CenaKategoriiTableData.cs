using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.CenaKategorii;

/// <summary>
/// Modeluje tabelę CENA_KATEGORII
/// </summary>
public class CenaKategoriiTableData
{
    /// <summary>
    /// Tworzy definicję tabeli dla CENA_KATEGORII na podstawie pozycji w hierarchii
    /// oraz wymaganych tabel.
    /// </summary>
    /// <param name="requiredTables">Lista nazw tabel, które muszą być zsynchronizowane przed eksportem CENA_KATEGORII</param>
    /// <returns>Obiekt TableData zawierający definicję tabeli CENA_KATEGORII</returns>
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // A price row whose category has no export ID is skipped by the WHERE clause. A price
        // row without a matching CENA is dropped by the inner join.
        const string query = @"SELECT
                    KATEGORIA_ARTYKULU.idExport AS ID_KATEGORII,
                    CENA.idExport AS ID_CENY,
                    CENA_KATEGORII.DOMYSLNY_NARZUT AS DOMYSLNY_NARZUT,
                    CENA_KATEGORII.AKT_CEN_PRZY_DOSTAWIE AS AKT_CEN_PRZY_DOSTAWIE
                FROM CENA_KATEGORII
                LEFT JOIN KATEGORIA_ARTYKULU ON CENA_KATEGORII.ID_KATEGORII = KATEGORIA_ARTYKULU.ID_KATEGORII
                JOIN CENA ON CENA.ID_CENY = CENA_KATEGORII.ID_CENY
                WHERE KATEGORIA_ARTYKULU.idExport IS NOT NULL";
        
        // The primary key is the pair ID_KATEGORII and ID_CENY. The unique rule repeats that pair,
        // so each category may hold each price at most once.
        var cenaKategoriiTableData = new TableData("CENA_KATEGORII", "Cena", "Magazyn")
        {
            StructureColumns =
            {
                new("ID_KATEGORII", new ColumnType(ColumnDataType.Varchar, isNullable: false, isPrimaryKey: true)),
                new("ID_CENY", new ColumnType(ColumnDataType.Varchar, isNullable: false, isPrimaryKey: true)),
                new("DOMYSLNY_NARZUT", new ColumnType(ColumnDataType.Decimal, precision: 8, scale: 2, isNullable: true)),
                new("AKT_CEN_PRZY_DOSTAWIE", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true, defaultValue: "1"))
            },
            UniqueConstraints =
            {
               new List<string> { "ID_KATEGORII", "ID_CENY" }
            }
        };

        // Position and prerequisite tables must be applied so that CENA is exported before this
        // table. Otherwise ID_CENY would point to price IDs that do not exist yet.
        cenaKategoriiTableData.ApplyPositionAndRequiredTables(position, requiredTables);
        cenaKategoriiTableData.ExportQueryBatch = new ExportQueryBatch
        {
            SqlExport = new ExportQueryCommand(ExportQuerySource.SQLite, query)
        };
        
        return cenaKategoriiTableData;
    }
}
