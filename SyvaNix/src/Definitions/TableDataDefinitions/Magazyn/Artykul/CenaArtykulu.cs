/*
 * Defines CENA_ARTYKULU, per-article price rows under ARTYKUL, with a numeric auto-increment key
 * and a unique article and price pair. Its export swaps both references for idExport values: the
 * article through ARTYKUL.POLE10, the price through CENA reached via the article's MAGAZYN.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.Artykul;

public class CenaArtykulu {
    public static TableData CreateTableData(int position, List<string> requiredTables) {
        // PRZELICZNIK_WAL is decimal(14,8) defaulting to 1 and SYM_WAL a three-character code
        // defaulting to empty; ID_CENA_ARTYKULU is the one column the export SELECT does not fill.
        TableData cenaArtykuluTableData = new TableData(
            name: "CENA_ARTYKULU",
            parent: "ARTYKUL",
            root: "Magazyn"
        ) {
            StructureColumns = {
                new("ID_ARTYKULU", new ColumnType(ColumnDataType.Varchar)),
                new("ID_CENY", new ColumnType(ColumnDataType.Varchar)),
                new("SYM_WAL", new ColumnType(ColumnDataType.Varchar, 3, isNullable: true, defaultValue: "''")),
                new("PRZELICZNIK_WAL", new ColumnType(ColumnDataType.Decimal, precision: 14, scale: 8, isNullable: true, defaultValue: "1")),
                new("OBL_WG_CEN_ZAK", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                new("CENA_NETTO", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                new("CENA_BRUTTO", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                new("UWAGI", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                new("AKT_CEN_PRZY_DOSTAWIE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "1")),
                new("ID_CENA_ARTYKULU", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isPrimaryKey: true, isAutoIncrement: true))
            },
            UniqueConstraints = {
                new List<string>{ "ID_ARTYKULU", "ID_CENY" },
                new List<string>{ "ID_CENA_ARTYKULU" }
            }
        };

        // CENA is inner-joined and limited to the firm of the item's warehouse, so a price with no
        // matching CENA row is not exported.
        cenaArtykuluTableData.ApplyPositionAndRequiredTables(position, requiredTables);
        // A price row with ID_CENY 3 on an article in a warehouse of firm 1 is exported only if
        // CENA holds ID_CENY 3 with ID_FIRMY 1. MAGAZYN is inner-joined too, so an article whose
        // ID_MAGAZYNU matches no warehouse drops all its prices. Exported rows mapping to the same
        // pair of idExport values would break the first unique key.
        cenaArtykuluTableData.ExportQueryBatch = new ExportQueryBatch() {
            SqlExport = {
                Query = @"SELECT
                ARTYKUL.idExport AS ID_ARTYKULU,
                CENA.idExport AS ID_CENY,
                CENA_ARTYKULU.SYM_WAL,
                CENA_ARTYKULU.PRZELICZNIK_WAL,
                CENA_ARTYKULU.OBL_WG_CEN_ZAK,
                CENA_ARTYKULU.CENA_NETTO,
                CENA_ARTYKULU.CENA_BRUTTO,
                CENA_ARTYKULU.UWAGI,
                CENA_ARTYKULU.AKT_CEN_PRZY_DOSTAWIE
            FROM CENA_ARTYKULU
            JOIN ARTYKUL ON ARTYKUL.POLE10 = CENA_ARTYKULU.ID_ARTYKULU
            JOIN MAGAZYN ON MAGAZYN.ID_MAGAZYNU = ARTYKUL.ID_MAGAZYNU
            JOIN CENA ON CENA.ID_CENY = CENA_ARTYKULU.ID_CENY AND CENA.ID_FIRMY = MAGAZYN.ID_FIRMY"
            }
        };

        return cenaArtykuluTableData;
    }
}
