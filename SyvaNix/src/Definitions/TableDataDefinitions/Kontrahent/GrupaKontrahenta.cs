/*
 * Describes the GRUPA_KONTRAHENTA table and copies customer groups from a SQLite source into an MS
 * SQL target in three stages. MS SQL commands first prune and measure the target. The SQLite
 * SELECT then shifts each group ID by the measured maximum and swaps the company ID for
 * FIRMA.idExport. Two MS SQL updates afterwards fix DOMYSLNA. The first update clears every
 * default that has a higher-ID default in the same company, and the second marks the lowest-ID
 * group of each company left with none. A company whose DOMYSLNA values are all NULL gets no
 * default, because MAX ignores NULL and the HAVING test fails.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using System.Collections.Generic;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent
{
    public class GrupaKontrahenta
    {
        /// <summary>
        /// Builds the definition for customer groups: its target structure, plus queries that clear
        /// unused groups, shift source IDs above the target's highest ID, and leave each company
        /// with exactly one default group.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // ID_GRUPY and NAZWA are declared non-nullable. The (ID_FIRMY, NAZWA) pair stops a
            // target company from holding two groups with the same name, so a copied group named
            // like one that survives the pre-export delete breaks it. For positive source IDs, the
            // (SEMAFOR, ID_GRUPY) pair stays distinct because copied IDs land above the target
            // maximum.
            TableData tableData = new TableData("GRUPA_KONTRAHENTA", "KONTRAHENT", "Kontrahent")
            {
                StructureColumns =
                {
                    new KeyValuePair<string, ColumnType>("ID_GRUPY", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: false, isPrimaryKey: true)),
                    new KeyValuePair<string, ColumnType>("ID_FIRMY", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0)),
                    new KeyValuePair<string, ColumnType>("ID_CENY", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0)),
                    new KeyValuePair<string, ColumnType>("NARZUT", new ColumnType(ColumnDataType.Decimal)),
                    new KeyValuePair<string, ColumnType>("NAZWA", new ColumnType(ColumnDataType.Varchar, isNullable: false)),
                    new KeyValuePair<string, ColumnType>("OPIS", new ColumnType(ColumnDataType.Varchar, length: 200)),
                    new KeyValuePair<string, ColumnType>("SEMAFOR", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0)),
                    new KeyValuePair<string, ColumnType>("FLAGA_STANU", new ColumnType(ColumnDataType.TinyInt, defaultValue: "0" )), 
                    new KeyValuePair<string, ColumnType>("DOMYSLNA", new ColumnType(ColumnDataType.TinyInt, defaultValue: "0"))
                },
                UniqueConstraints = new List<List<string>>
                {
                    new List<string> {"SEMAFOR", "ID_GRUPY"},
                    new List<string> {"ID_FIRMY", "NAZWA"}
                }
            };
            // Applied after the column list is set up, before the export queries are attached.
            tableData.ApplyPositionAndRequiredTables(position, requiredTables);

            // The first pre-export command picks the target company with the highest ID_FIRMY and
            // deletes its groups that no KONTRAHENT row points to. If FIRMA is empty, @idFirmy is
            // NULL and nothing is deleted. The second command reads MAX(ID_GRUPY) after that
            // delete, and the index 1 in "[1]['MaxIdGrupy']" points at its result, so reordering
            // the list means changing the index. Example: a target maximum of 40 gives @0 = 40,
            // and source groups 1, 2 and 3 arrive as 41, 42 and 43. An empty table gives 0. The
            // inner JOIN on FIRMA drops groups whose company is missing.
            tableData.ExportQueryBatch = new ExportQueryBatch()
            {
                PreExportSqlQueries =
                [
                    new ExportQueryCommand(
                        ExportQuerySource.MsSQL,
                            $"""
                            DECLARE @idFirmy NUMERIC(18,0);

                                                                SET @idFirmy = (
                                                                    SELECT TOP 1 ID_FIRMY 
                                                                    FROM FIRMA 
                                                                    ORDER BY ID_FIRMY DESC
                                                                );

                                                                DELETE G
                                                                FROM GRUPA_KONTRAHENTA G
                                                                WHERE G.ID_FIRMY = @idFirmy
                                                                AND NOT EXISTS (
                                                                    SELECT 1
                                                                    FROM KONTRAHENT k
                                                                    WHERE k.ID_GRUPY = G.ID_GRUPY
                                                                );
                            """
                    ),

                    new ExportQueryCommand(
                        ExportQuerySource.MsSQL,
                        $"""
                        SELECT ISNULL(MAX(ID_GRUPY), 0) AS MaxIdGrupy FROM GRUPA_KONTRAHENTA;
                        """
                    )

                ],
                SqlExport = new ExportQueryCommand(ExportQuerySource.SQLite,
                $"""
                SELECT
                GRUPA_KONTRAHENTA.ID_GRUPY + @0 AS ID_GRUPY,
                FIRMA.idExport AS ID_FIRMY,
                GRUPA_KONTRAHENTA.ID_CENY,
                GRUPA_KONTRAHENTA.NARZUT,
                GRUPA_KONTRAHENTA.NAZWA,
                GRUPA_KONTRAHENTA.OPIS,
                GRUPA_KONTRAHENTA.SEMAFOR,
                GRUPA_KONTRAHENTA.FLAGA_STANU,
                GRUPA_KONTRAHENTA.DOMYSLNA
            FROM GRUPA_KONTRAHENTA
            JOIN FIRMA ON GRUPA_KONTRAHENTA.ID_FIRMY = FIRMA.ID_FIRMY
            """, parameters: $"[1]['MaxIdGrupy']"),
                PostExportSqlQueries =
                [
                    new ExportQueryCommand(ExportQuerySource.MsSQL,
                $"""

                    UPDATE G
                    SET G.DOMYSLNA = 0
                    FROM GRUPA_KONTRAHENTA G
                    JOIN GRUPA_KONTRAHENTA X 
                        ON X.ID_FIRMY = G.ID_FIRMY
                        AND X.DOMYSLNA = 1
                        AND X.ID_GRUPY > G.ID_GRUPY
                    WHERE G.DOMYSLNA = 1
                ;
                """),
                    new ExportQueryCommand(ExportQuerySource.MsSQL,
                $"""

                    UPDATE GRUPA_KONTRAHENTA
                    SET DOMYSLNA = 1
                    WHERE ID_GRUPY IN (
                        SELECT MIN(ID_GRUPY)
                        FROM GRUPA_KONTRAHENTA
                        GROUP BY ID_FIRMY
                        HAVING MAX(DOMYSLNA) = 0
                    )
                ;
                """)
                ]
            };


            // After the post-export updates each company has at most one default group, so the TOP
            // 1 pick in Kontrahent's post-export update has a single candidate.
            return tableData;
        }
    }
}
