/*
 * Builds the CENNIK_INDYWIDUALNY table definition, a child of KONTRAHENT under the Kontrahent
 * root, together with its export batch. The data columns come from the initializer, and the
 * auto-increment key is appended afterwards. A three-column unique constraint and the caller's
 * position and required tables follow. The batch's SELECT replaces the stored group, article and
 * price ids with the idExport values of the joined rows, and its post-export command rewrites
 * INDEKS from the article's catalogue index.
 */
using Shared.DataStructures;
using System.Collections.Generic;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Cennik
{
    public class CennikIndywidualny
    {
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            TableData cennikIndywidualnyTableData = new TableData(
                name: "CENNIK_INDYWIDUALNY",
                parent: "KONTRAHENT",
                root: "Kontrahent"
            )
            {
                StructureColumns =
                    {
                        new("ID_GRUPY", new ColumnType(ColumnDataType.Numeric, isNullable: false)),

                        new("ID_ARTYKULU", new ColumnType(ColumnDataType.Numeric, isNullable: false)),

                        new("ID_CENY", new ColumnType(ColumnDataType.Numeric)),

                        new("INDEKS", new ColumnType(ColumnDataType.Varchar, length: 20)),

                        new("NAZWA_ARTYKULU", new ColumnType(ColumnDataType.Varchar, length: 230)),

                        new("UWAGI", new ColumnType(ColumnDataType.Varchar)),

                        new("TRYB", new ColumnType(ColumnDataType.TinyInt)),

                        new("SYM_WAL", new ColumnType(ColumnDataType.Varchar, length: 3, defaultValue: "''")),

                        new("CENA_NETTO", new ColumnType(ColumnDataType.Decimal)),

                        new("CENA_BRUTTO", new ColumnType(ColumnDataType.Decimal)),

                        new("UPUST", new ColumnType(ColumnDataType.Decimal)),

                        new("SPRZEDAZ_ZAKUP", new ColumnType(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0"))
                    }
            };

            // The key is appended after the initializer, so it is the last entry in
            // StructureColumns, and the export SELECT does not read it.
            cennikIndywidualnyTableData.StructureColumns.Add(new("ID_CENNIK_INDYWIDUALNY", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: false, isPrimaryKey: true, isAutoIncrement: true)));

            // A row is identified by its group, article and SPRZEDAZ_ZAKUP together. Group 3 with
            // article 7 may appear once with SPRZEDAZ_ZAKUP 0 and once with 1, but not twice with
            // the same value.
            cennikIndywidualnyTableData.UniqueConstraints.Add(new List<string>() { "ID_GRUPY", "ID_ARTYKULU", "SPRZEDAZ_ZAKUP" });

            cennikIndywidualnyTableData.ApplyPositionAndRequiredTables(position, requiredTables);

            ExportQueryBatch batch = new ExportQueryBatch();
            // The inner joins drop any row whose article, price or group has no match. The article
            // is matched through ARTYKUL.POLE10, whereas the post-export command joins ARTYKUL on
            // ID_ARTYKULU.
            batch.SqlExport.Query = @"SELECT
                GRUPA_KONTRAHENTA.idExport AS ID_GRUPY,
                ARTYKUL.idExport AS ID_ARTYKULU,
                CENA.idExport AS ID_CENY,
                CENNIK_INDYWIDUALNY.INDEKS,
                CENNIK_INDYWIDUALNY.NAZWA_ARTYKULU,
                CENNIK_INDYWIDUALNY.UWAGI,
                CENNIK_INDYWIDUALNY.TRYB,
                CENNIK_INDYWIDUALNY.SYM_WAL,
                CENNIK_INDYWIDUALNY.CENA_NETTO,
                CENNIK_INDYWIDUALNY.CENA_BRUTTO,
                CENNIK_INDYWIDUALNY.UPUST,
                CENNIK_INDYWIDUALNY.SPRZEDAZ_ZAKUP
            FROM CENNIK_INDYWIDUALNY
            JOIN ARTYKUL ON CENNIK_INDYWIDUALNY.ID_ARTYKULU = ARTYKUL.POLE10
            JOIN CENA ON CENNIK_INDYWIDUALNY.ID_CENY = CENA.ID_CENY
            JOIN GRUPA_KONTRAHENTA ON CENNIK_INDYWIDUALNY.ID_GRUPY = GRUPA_KONTRAHENTA.ID_GRUPY";
            // INDEKS is overwritten only where it differs from INDEKS_KATALOGOWY. Rows where
            // either side is NULL fail the <> test and keep their current value.
            batch.PostExportSqlQueries = new List<ExportQueryCommand>
            {
                new ExportQueryCommand
                (
                    source: ExportQuerySource.MsSQL,
                    query: @"
                    UPDATE CENNIK_INDYWIDUALNY 
                        SET CENNIK_INDYWIDUALNY.INDEKS = ARTYKUL.INDEKS_KATALOGOWY  
                    FROM CENNIK_INDYWIDUALNY 
                    JOIN ARTYKUL ON ARTYKUL.ID_ARTYKULU = CENNIK_INDYWIDUALNY.ID_ARTYKULU 
                    WHERE CENNIK_INDYWIDUALNY.INDEKS <> ARTYKUL.INDEKS_KATALOGOWY  
                ;"
                )
            };

            cennikIndywidualnyTableData.ExportQueryBatch = batch;

            return cennikIndywidualnyTableData;
        }
    }
}
