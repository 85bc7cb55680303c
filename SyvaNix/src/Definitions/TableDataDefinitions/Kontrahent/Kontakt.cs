/*
 * Describes the KONTAKT table and copies contact persons from a SQLite source into an MS SQL
 * target with one SELECT and no pre-export or post-export commands. Each contact's ID_KONTRAHENTA
 * is replaced by KONTRAHENT.idExport. The contractor rows therefore have to be exported first, and
 * the inner JOIN drops contacts whose contractor is missing in the source. ID_KONTAKTU is not
 * selected, so the target supplies it on insert. The remaining columns, including the RODO fields,
 * pass through with their source values.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using System.Collections.Generic;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent
{
    /// <summary>
    /// Holds only the static factory below and keeps no state, so every call builds an independent
    /// definition.
    /// </summary>
    public class Kontakt
    {
        /// <summary>
        /// Builds the definition for contact persons. The columns are appended one by one after the
        /// initializer, and their order matches the SELECT below, apart from ID_KONTAKTU.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // ID_KONTAKTU uses the same positional flag pattern as RACHUNEK_FIRMY.ID_RACHUNKU,
            // while the other columns use named arguments. ID_KONTRAHENTA ends up holding target
            // contractor IDs, not source ones, because it is filled from idExport.
            TableData tableData = new TableData("KONTAKT", "KONTRAHENT", "Kontrahent")
            {
                StructureColumns =
                {
                    new KeyValuePair<string, ColumnType>("ID_KONTAKTU", new ColumnType(ColumnDataType.Numeric, null, 18, 0, false, true, true)),
                    new KeyValuePair<string, ColumnType>("ID_KONTRAHENTA", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0)),
                }
            };

            // ApplyPositionAndRequiredTables is called only after the last column is added, so
            // every column is in place when it runs.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NAZWISKO", new ColumnType(ColumnDataType.Varchar, length: 50)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("IMIE", new ColumnType(ColumnDataType.Varchar, length: 50)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TYTUL", new ColumnType(ColumnDataType.Varchar, length: 20)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("STANOWISKO", new ColumnType(ColumnDataType.Varchar, length: 50)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TEL", new ColumnType(ColumnDataType.Varchar, length: 50)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TEL_KOM", new ColumnType(ColumnDataType.Varchar, length: 50)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("FAX", new ColumnType(ColumnDataType.Varchar, length: 50)));
            // E_MAIL and E_MAIL_DW are the two 255-character columns. This definition attaches no
            // validators, while Kontrahent attaches an EmailValidator to ADRES_EMAIL.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("E_MAIL", new ColumnType(ColumnDataType.Varchar, length: 255)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("UWAGI", new ColumnType(ColumnDataType.Varchar, length: 200)));
            // The default of 0 applies only to inserts that leave DOMYSLNY out. The SELECT always
            // supplies it, so a NULL coming from the source is not turned into 0.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DOMYSLNY", new ColumnType(ColumnDataType.TinyInt, defaultValue: "0")));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("E_MAIL_DW", new ColumnType(ColumnDataType.Varchar, length: 255)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("GG_NR", new ColumnType(ColumnDataType.Varchar, length: 30)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("SKYPE_NR", new ColumnType(ColumnDataType.Varchar, length: 30)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("SMS_ZGODA", new ColumnType(ColumnDataType.TinyInt, defaultValue: "0")));
            // WYSYLAJ_RAPORTY and the five RAPORTY_ flags default to 1, while DOMYSLNY and
            // SMS_ZGODA default to 0. Because the SELECT provides every one of these columns, the
            // defaults matter only for rows inserted without them, such as rows added in the
            // target outside this copy.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("WYSYLAJ_RAPORTY", new ColumnType(ColumnDataType.TinyInt, defaultValue: "1")));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RAPORTY_MAG", new ColumnType(ColumnDataType.TinyInt, defaultValue: "1")));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RAPORTY_ZAM", new ColumnType(ColumnDataType.TinyInt, defaultValue: "1")));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RAPORTY_OFE", new ColumnType(ColumnDataType.TinyInt, defaultValue: "1")));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RAPORTY_HAN", new ColumnType(ColumnDataType.TinyInt, defaultValue: "1")));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RAPORTY_FIN", new ColumnType(ColumnDataType.TinyInt, defaultValue: "1")));
            // POLE1 to POLE10 get no length, unlike the other text columns here, so their size
            // comes from whatever ColumnType assumes for a Varchar without one. Kontrahent
            // declares the same ten names with a loop.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE1", new ColumnType(ColumnDataType.Varchar)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE2", new ColumnType(ColumnDataType.Varchar)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE3", new ColumnType(ColumnDataType.Varchar)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE4", new ColumnType(ColumnDataType.Varchar)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE5", new ColumnType(ColumnDataType.Varchar)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE6", new ColumnType(ColumnDataType.Varchar)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE7", new ColumnType(ColumnDataType.Varchar)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE8", new ColumnType(ColumnDataType.Varchar)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE9", new ColumnType(ColumnDataType.Varchar)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE10", new ColumnType(ColumnDataType.Varchar)));
            // newid() is only a default. The export still selects the source GUID, so copied rows
            // carry their source value.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("GUID_RODO_KONTAKT", new ColumnType(ColumnDataType.UniqueIdentifier, isNullable: false, defaultValue: "newid()")));
            // Non-nullable with no default, so every exported row must bring a RODO_DATA value
            // from the source.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODO_DATA", new ColumnType(ColumnDataType.Integer, isNullable: false)));
            // Non-nullable with a default of 0. Unlike RODO_DATA it can be omitted on insert, but
            // the SELECT passes the source value through, so a source NULL still reaches this NOT
            // NULL column.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODO_ZANONIMIZOWANY", new ColumnType(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")));
            tableData.ApplyPositionAndRequiredTables(position, requiredTables);

            // IDs are not offset here and no defaults are normalized. DOMYSLNY is copied exactly
            // as it is in the source.
            tableData.ExportQueryBatch = new ExportQueryBatch()
            {
                SqlExport = new ExportQueryCommand(ExportQuerySource.SQLite,
                $"""
                SELECT
                KONTRAHENT.idExport AS ID_KONTRAHENTA,
                KONTAKT.NAZWISKO,
                KONTAKT.IMIE,
                KONTAKT.TYTUL,
                KONTAKT.STANOWISKO,
                KONTAKT.TEL,
                KONTAKT.TEL_KOM,
                KONTAKT.FAX,
                KONTAKT.E_MAIL,
                KONTAKT.UWAGI,
                KONTAKT.DOMYSLNY,
                KONTAKT.E_MAIL_DW,
                KONTAKT.GG_NR,
                KONTAKT.SKYPE_NR,
                KONTAKT.SMS_ZGODA,
                KONTAKT.WYSYLAJ_RAPORTY,
                KONTAKT.RAPORTY_MAG,
                KONTAKT.RAPORTY_ZAM,
                KONTAKT.RAPORTY_OFE,
                KONTAKT.RAPORTY_HAN,
                KONTAKT.RAPORTY_FIN,
                KONTAKT.POLE1,
                KONTAKT.POLE2,
                KONTAKT.POLE3,
                KONTAKT.POLE4,
                KONTAKT.POLE5,
                KONTAKT.POLE6,
                KONTAKT.POLE7,
                KONTAKT.POLE8,
                KONTAKT.POLE9,
                KONTAKT.POLE10,
                KONTAKT.GUID_RODO_KONTAKT,
                KONTAKT.RODO_DATA,
                KONTAKT.RODO_ZANONIMIZOWANY
            FROM KONTAKT
            JOIN KONTRAHENT ON KONTAKT.ID_KONTRAHENTA = KONTRAHENT.ID_KONTRAHENTA
            """)
            };
            // Each call returns a new TableData, and nothing is cached between calls.
            return tableData;
        }
    }
}
