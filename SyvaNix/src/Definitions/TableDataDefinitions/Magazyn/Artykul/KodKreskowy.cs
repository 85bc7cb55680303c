/*
 * Defines KOD_KRESKOWY, barcode rows placed under MAGAZYN rather than ARTYKUL, whose only unique
 * key is the numeric auto-increment ID_KODU_KRESKOWEGO, so the barcode value itself may repeat.
 * The export maps warehouse, article and unit references to idExport values, and one MsSQL command
 * run afterwards re-points a barcode's unit to an article-specific unit when one exists.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.Artykul;

public class KodKreskowy {
    public static TableData CreateTableData(int position, List<string> requiredTables) {
        // ID_JEDNOSTKI defaults to 0 and DOM_ILOSC, decimal(16,4), to 1; ID_ARTYKULU and
        // ID_JEDNOSTKI are nullable.
        TableData kodKreskowyTableData = new TableData(
            name: "KOD_KRESKOWY",
            parent: "MAGAZYN",
            root: "Magazyn"
        ) {
            StructureColumns = {
                new("ID_MAGAZYNU", new ColumnType(ColumnDataType.Varchar)),
                new("KOD_KRESKOWY", new ColumnType(ColumnDataType.Varchar, 20)),
                new("ID_ARTYKULU", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                new("ID_JEDNOSTKI", new ColumnType(ColumnDataType.Varchar, isNullable: true, defaultValue: "0")),
                new("DOM_ILOSC", new ColumnType(ColumnDataType.Decimal, precision: 16, scale: 4, isNullable: true, defaultValue: "1")),
                new("OPIS", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                new("OPIS_CD", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                new("PRZENOS_OPIS", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                new("ID_KODU_KRESKOWEGO", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isPrimaryKey: true, isAutoIncrement: true))
            },
            UniqueConstraints = {
                new List<string>{ "ID_KODU_KRESKOWEGO" }
            }
        };

        kodKreskowyTableData.ApplyPositionAndRequiredTables(position, requiredTables);
        // The export joins are inner, so a barcode with a null ID_ARTYKULU or ID_JEDNOSTKI is
        // skipped, and the article must sit in the barcode's warehouse and the unit in that
        // warehouse's firm. The later command, which matches ARTYKUL by ID_ARTYKULU rather than
        // POLE10, looks for a unit whose SKROT is the current unit's SKROT plus '_ART' and whose
        // ID_ARTYKULU is the barcode's article: a barcode on unit 'kg' of article 42, with a
        // 'kg_ART' unit of ID 7 for article 42, gets ID_JEDNOSTKI 7. Rows already on that unit or
        // with a null unit are left alone.
        kodKreskowyTableData.ExportQueryBatch = new ExportQueryBatch() {
            SqlExport = {
                Query = @"
            SELECT
                MAGAZYN.idExport AS ID_MAGAZYNU,
                KOD_KRESKOWY.KOD_KRESKOWY,
                ARTYKUL.idExport AS ID_ARTYKULU,
                JEDNOSTKA.idExport AS ID_JEDNOSTKI,
                KOD_KRESKOWY.DOM_ILOSC,
                KOD_KRESKOWY.OPIS,
                KOD_KRESKOWY.OPIS_CD,
                KOD_KRESKOWY.PRZENOS_OPIS
            FROM KOD_KRESKOWY
            JOIN MAGAZYN ON MAGAZYN.ID_MAGAZYNU = KOD_KRESKOWY.ID_MAGAZYNU
            JOIN ARTYKUL ON ARTYKUL.POLE10 = KOD_KRESKOWY.ID_ARTYKULU AND ARTYKUL.ID_MAGAZYNU = KOD_KRESKOWY.ID_MAGAZYNU
            JOIN JEDNOSTKA AS JEDNOSTKA ON JEDNOSTKA.ID_JEDNOSTKI = KOD_KRESKOWY.ID_JEDNOSTKI AND JEDNOSTKA.ID_FIRMY = MAGAZYN.ID_FIRMY"
            },

            PostExportSqlQueries = [
                 new ExportQueryCommand (
                     source: ExportQuerySource.MsSQL,
                     query: @"
                    UPDATE KOD_KRESKOWY 
                        SET KOD_KRESKOWY.ID_JEDNOSTKI = JEDNOSTKA_POM.ID_JEDNOSTKI  
                    FROM KOD_KRESKOWY 
                    JOIN MAGAZYN ON MAGAZYN.ID_MAGAZYNU = KOD_KRESKOWY.ID_MAGAZYNU
                    JOIN ARTYKUL ON ARTYKUL.ID_ARTYKULU = KOD_KRESKOWY.ID_ARTYKULU AND ARTYKUL.ID_MAGAZYNU = KOD_KRESKOWY.ID_MAGAZYNU
                    JOIN JEDNOSTKA AS JEDNOSTKA ON JEDNOSTKA.ID_JEDNOSTKI = KOD_KRESKOWY.ID_JEDNOSTKI AND JEDNOSTKA.ID_FIRMY = MAGAZYN.ID_FIRMY
                    JOIN JEDNOSTKA AS JEDNOSTKA_POM ON JEDNOSTKA_POM.SKROT = CONCAT(JEDNOSTKA.SKROT, '_ART')  AND ARTYKUL.ID_ARTYKULU  = JEDNOSTKA_POM.ID_ARTYKULU 
                    WHERE KOD_KRESKOWY.ID_JEDNOSTKI <> JEDNOSTKA_POM.ID_JEDNOSTKI AND KOD_KRESKOWY.ID_JEDNOSTKI IS NOT NULL
                ;")
            ]
        };

        return kodKreskowyTableData;
    }
}
