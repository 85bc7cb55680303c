/*
 * Builds the definition for CENNIK_KONTRAHENTA, the per-customer price rows. The columns are
 * declared in the initializer, the identity key is appended, then the unique rule and the position
 * data are applied. An export batch is then filled with a select and one post-export MsSQL update,
 * attached, and returned. The select replaces the article, customer and price ids with the
 * idExport values of ARTYKUL, KONTRAHENT and CENA. Because of this, the update matches target
 * articles on ARTYKUL.ID_ARTYKULU against that exported value.
 */
using Shared.DataStructures;
using System.Collections.Generic;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Cennik
{
    /// <summary>
    /// Has only a static factory and no state, so each call gives an independent definition.
    /// </summary>
    public class CennikKontrahenta
    {
        /// <summary>
        /// Builds the CENNIK_KONTRAHENTA definition, the per-customer price list keyed by article,
        /// customer and sale/purchase flag.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // ID_CENY is nullable, which lets rows from the LEFT JOIN without a price load.
            // ID_ARTYKULU, ID_KONTRAHENTA and SPRZEDAZ_ZAKUP are not nullable, and together they
            // form the unique rule.
            TableData cennikKontrahentaTableData = new TableData(
                name: "CENNIK_KONTRAHENTA",
                parent: "KONTRAHENT",
                root: "Kontrahent"
            )
            {
                StructureColumns =
                    {
                        new("ID_ARTYKULU", new ColumnType(ColumnDataType.Numeric, isNullable: false)),

                        new("ID_KONTRAHENTA", new ColumnType(ColumnDataType.Numeric, isNullable: false)),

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

            // Added after the initializer, so the identity comes last in the column list. The
            // export query does not select it, so the target generates its values.
            cennikKontrahentaTableData.StructureColumns.Add(new("ID_CENNIK_KONTRAHENTA", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: false, isPrimaryKey: true, isAutoIncrement: true)));

            // One price per article, customer and direction; a duplicate triple in the source
            // would break the load.
            cennikKontrahentaTableData.UniqueConstraints.Add(new List<string>() { "ID_ARTYKULU", "ID_KONTRAHENTA", "SPRZEDAZ_ZAKUP" });

            // Called only once the column list and the unique rule are final.
            cennikKontrahentaTableData.ApplyPositionAndRequiredTables(position, requiredTables);

            // The batch is built in a local and filled before it is assigned. Its SqlExport exists
            // from construction, because the next line sets its Query directly.
            ExportQueryBatch batch = new ExportQueryBatch();
            // Articles are matched through ARTYKUL.POLE10 and customers by ID_KONTRAHENTA, both
            // mapped to idExport. CENA is left-joined, so a row without a price still loads, with
            // a NULL ID_CENY.
            batch.SqlExport.Query = @"SELECT
                ARTYKUL.idExport AS ID_ARTYKULU,
                KONTRAHENT.idExport AS ID_KONTRAHENTA,
                CENA.idExport AS ID_CENY,
                CENNIK_KONTRAHENTA.INDEKS,
                CENNIK_KONTRAHENTA.NAZWA_ARTYKULU,
                CENNIK_KONTRAHENTA.UWAGI,
                CENNIK_KONTRAHENTA.TRYB,
                CENNIK_KONTRAHENTA.SYM_WAL,
                CENNIK_KONTRAHENTA.CENA_NETTO,
                CENNIK_KONTRAHENTA.CENA_BRUTTO,
                CENNIK_KONTRAHENTA.UPUST,
                CENNIK_KONTRAHENTA.SPRZEDAZ_ZAKUP
            FROM CENNIK_KONTRAHENTA
            JOIN ARTYKUL ON CENNIK_KONTRAHENTA.ID_ARTYKULU = ARTYKUL.POLE10
            JOIN KONTRAHENT ON CENNIK_KONTRAHENTA.ID_KONTRAHENTA = KONTRAHENT.ID_KONTRAHENTA
            LEFT JOIN CENA ON CENNIK_KONTRAHENTA.ID_CENY = CENA.ID_CENY";
            // Unlike the group price list, INDEKS is replaced only when it also equals
            // NAZWA_ARTYKULU, so indexes that were entered separately are kept.
            batch.PostExportSqlQueries = new List<ExportQueryCommand>
            {
                new ExportQueryCommand
                (
                    source: ExportQuerySource.MsSQL,
                    query: @"
                    UPDATE CENNIK_KONTRAHENTA 
                        SET CENNIK_KONTRAHENTA.INDEKS = ARTYKUL.INDEKS_KATALOGOWY  
                    FROM CENNIK_KONTRAHENTA 
                    JOIN ARTYKUL ON ARTYKUL.ID_ARTYKULU = CENNIK_KONTRAHENTA.ID_ARTYKULU 
                    WHERE CENNIK_KONTRAHENTA.INDEKS <> ARTYKUL.INDEKS_KATALOGOWY
                    AND CENNIK_KONTRAHENTA.NAZWA_ARTYKULU = CENNIK_KONTRAHENTA.INDEKS
                ;"
                )
            };

            // For example, a row whose INDEKS and NAZWA_ARTYKULU are both X, with catalogue index
            // Y, gets INDEKS Y. A row with INDEKS A and name B keeps A, and a NULL INDEKS fails
            // both tests.
            cennikKontrahentaTableData.ExportQueryBatch = batch;

            // Returns the definition with its columns, constraint, ordering data, export select
            // and post-export update.
            return cennikKontrahentaTableData;
        }
    }
}
