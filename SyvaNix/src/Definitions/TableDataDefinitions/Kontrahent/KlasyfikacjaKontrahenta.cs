/*
 * Describes KLASYFIKACJA_KONTRAHENTA and copies contractor classifications from a SQLite source
 * into an MS SQL target. A single MS SQL pre-export command returns the target's highest
 * ID_KLASYFIKACJI and then clears the latest company's rows. The SQLite SELECT shifts each ID by
 * that value and maps the company through FIRMA.idExport. Two updates afterwards leave each
 * company with at most one default.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using System.Collections.Generic;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent
{
    public class KlasyfikacjaKontrahenta
    {
        /// <summary>
        /// Builds the definition for customer classifications. It follows the same scheme as
        /// groups, except that the pre-export step deletes every row of the latest company.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // ID_KLASYFIKACJI and NAZWA are declared non-nullable. The only uniqueness rule is the
            // (ID_FIRMY, NAZWA) pair, and unlike GRUPA_KONTRAHENTA there is no SEMAFOR column.
            TableData tableData = new TableData("KLASYFIKACJA_KONTRAHENTA", "KONTRAHENT", "Kontrahent")
            {
                StructureColumns =
                {
                    new KeyValuePair<string, ColumnType>("ID_KLASYFIKACJI", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: false, isPrimaryKey: true)),
                    new KeyValuePair<string, ColumnType>("ID_FIRMY", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0)),
                    new KeyValuePair<string, ColumnType>("NAZWA", new ColumnType(ColumnDataType.Varchar, isNullable: false)),
                    new KeyValuePair<string, ColumnType>("OPIS", new ColumnType(ColumnDataType.Varchar)),
                    new KeyValuePair<string, ColumnType>("KONTO_FK", new ColumnType(ColumnDataType.Varchar)),
                    new KeyValuePair<string, ColumnType>("ANALITYKA_KONTRAHENTA", new ColumnType(ColumnDataType.TinyInt)),
                    new KeyValuePair<string, ColumnType>("DOMYSLNA", new ColumnType(ColumnDataType.TinyInt, defaultValue: "0"))
                },
                UniqueConstraints = new List<List<string>>
                {
                    new List<string> {"ID_FIRMY", "NAZWA"}
                }
            };
            tableData.ApplyPositionAndRequiredTables(position, requiredTables);

            // The pre-export text reads MAX before it deletes, so the offset still counts the rows
            // it then removes. With a target maximum of 10, source ID 1 becomes 11 even if IDs 9
            // and 10 were just deleted. The delete takes every row of the company with the highest
            // ID_FIRMY, whether or not a contractor refers to it, and it does nothing when FIRMA
            // is empty. "[0]['MaxIdKlasyfikacji']" points at the SELECT result of this single
            // command. The post-export pair keeps only the highest-ID default per company and
            // marks the lowest ID where no default remains.
            tableData.ExportQueryBatch = new ExportQueryBatch()
            {
                PreExportSqlQueries =
                [
                    new ExportQueryCommand(ExportQuerySource.MsSQL, $"""SELECT ISNULL(MAX(ID_KLASYFIKACJI), 0) AS MaxIdKlasyfikacji FROM KLASYFIKACJA_KONTRAHENTA;DECLARE @idFirmy NUMERIC(18,0);SET @idFirmy = (SELECT TOP 1 ID_FIRMY FROM FIRMA ORDER BY ID_FIRMY DESC);DELETE FROM KLASYFIKACJA_KONTRAHENTA WHERE ID_FIRMY = @idFirmy;""")
                ],
                SqlExport = new ExportQueryCommand(ExportQuerySource.SQLite,
                $"""
                SELECT
                KLASYFIKACJA_KONTRAHENTA.ID_KLASYFIKACJI + @0 AS ID_KLASYFIKACJI,
                FIRMA.idExport AS ID_FIRMY,
                KLASYFIKACJA_KONTRAHENTA.NAZWA,
                KLASYFIKACJA_KONTRAHENTA.OPIS,
                KLASYFIKACJA_KONTRAHENTA.KONTO_FK,
                KLASYFIKACJA_KONTRAHENTA.ANALITYKA_KONTRAHENTA,
                KLASYFIKACJA_KONTRAHENTA.DOMYSLNA
            FROM KLASYFIKACJA_KONTRAHENTA
            JOIN FIRMA ON KLASYFIKACJA_KONTRAHENTA.ID_FIRMY = FIRMA.ID_FIRMY
            """, parameters: $"[0]['MaxIdKlasyfikacji']"),
                PostExportSqlQueries =
                [
                    new ExportQueryCommand(ExportQuerySource.MsSQL,
                $"""

                    UPDATE K
                    SET K.DOMYSLNA = 0
                    FROM KLASYFIKACJA_KONTRAHENTA K
                    JOIN KLASYFIKACJA_KONTRAHENTA X 
                        ON X.ID_FIRMY = K.ID_FIRMY
                        AND X.DOMYSLNA = 1
                        AND X.ID_KLASYFIKACJI > K.ID_KLASYFIKACJI
                    WHERE K.DOMYSLNA = 1
                ;
                """),
                    new ExportQueryCommand(ExportQuerySource.MsSQL,
                $"""

                    UPDATE KLASYFIKACJA_KONTRAHENTA
                    SET DOMYSLNA = 1
                    WHERE ID_KLASYFIKACJI IN (
                        SELECT MIN(ID_KLASYFIKACJI)
                        FROM KLASYFIKACJA_KONTRAHENTA
                        GROUP BY ID_FIRMY
                        HAVING MAX(DOMYSLNA) = 0
                    )
                ;
                """)
                ]
            };

            return tableData;
        }
    }
}
