/*
 * Builds the table definition for employee addresses: the column layout with types, lengths,
 * nullability and database defaults, a composite uniqueness rule, and an export query that reads
 * the source rows. Everything happens in one static factory that fills a new TableData step by
 * step. It adds the columns, then the constraint, then passes the caller's ordering data to
 * ApplyPositionAndRequiredTables, and finally attaches the query. No state is kept between calls.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma.Pracownik
{
    public class AdresyPracownika
    {
        /// <summary>
        /// Each call creates and returns a new TableData, so callers may change the result without
        /// affecting other calls. The position and requiredTables arguments are not read here; they
        /// are only forwarded to ApplyPositionAndRequiredTables.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // The key column is declared inside the initializer, so it comes first in
            // StructureColumns. It is Numeric(18,0) and non-nullable, and it is the only column
            // that passes the trailing true argument. The Add calls below append the other columns
            // after it, in the order they are written.
            var tableData = new TableData(
                "ADRESY_PRACOWNIKA",         // OriginName
                "PRACOWNIK",                 // OriginTableName
                "Kontrahent",                // SourceType
                0                            // IterationOrder
            )
            {
                StructureColumns =
                {
                    new KeyValuePair<string, ColumnType>("ID_ADRESY_PRAC", new ColumnType(
                        ColumnDataType.Numeric,
                        default,
                        precision: 18,
                        0,
                        isNullable: false,
                        isPrimaryKey: true,
                        true
                    )),
                }
            };

            // DATA_OD is non-nullable because it is part of the unique key defined further down.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DATA_OD", new ColumnType(ColumnDataType.Integer, default, default, default, isNullable: false, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("WOJEWODZTWO", new ColumnType(ColumnDataType.Varchar, 30, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POWIAT", new ColumnType(ColumnDataType.Varchar, 40, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("GMINA", new ColumnType(ColumnDataType.Varchar, 40, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("MIEJSCOWOSC", new ColumnType(ColumnDataType.Varchar, 40, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KOD_POCZTOWY", new ColumnType(ColumnDataType.Varchar, 20, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POCZTA", new ColumnType(ColumnDataType.Varchar, 40, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ULICA", new ColumnType(ColumnDataType.Varchar, 40, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_DOMU", new ColumnType(ColumnDataType.Varchar, 10, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_LOKALU", new ColumnType(ColumnDataType.Varchar, 10, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TELEFON", new ColumnType(ColumnDataType.Varchar, 50, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("FAKS", new ColumnType(ColumnDataType.Varchar, 50, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("E_MAIL", new ColumnType(ColumnDataType.Varchar, 50, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("SKRYTKA", new ColumnType(ColumnDataType.Varchar, 10, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("AKTYWNY", new ColumnType(ColumnDataType.TinyInt, default, default, default, isNullable: true, default)));
            // Here the column is nullable, but the export query fills it from PRACOWNIK.idExport
            // through an inner join, so exported rows carry the employee's export id rather than
            // the source ID_PRACOWNIKA.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_PRACOWNIKA", new ColumnType(ColumnDataType.Numeric, default, precision: 18, 0, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("SYM_KRAJU", new ColumnType(ColumnDataType.Varchar, 3, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_DATA_OD", new ColumnType(ColumnDataType.DateTime, default, default, default, isNullable: true, default)));
            // Precision 18 and scale 0 are passed by position here rather than by name; the
            // resulting type is the same Numeric(18,0) as ID_PRACOWNIKA.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_ID_URZEDU_SKARBOWEGO", new ColumnType(ColumnDataType.Numeric, default, 18, 0, isNullable: true, default)));
            // The default is SQL expression text, so the literal needs its own single quotes. An
            // insert that leaves out TYP_ADRESU gets 'M', and that value then takes part in the
            // unique key.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TYP_ADRESU", new ColumnType(ColumnDataType.Char, 1, default, default, isNullable: true, default, default, "'M'")));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TELEX", new ColumnType(ColumnDataType.Varchar, 50, default, default, isNullable: true, default)));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KRAJ", new ColumnType(ColumnDataType.Varchar, 50, default, default, isNullable: true, default)));
            // These three non-nullable columns have SQL defaults, so an insert that leaves them
            // out still succeeds. The GUID comes from newid(). RODO_DATA comes from getdate()-(1),
            // the moment of insertion minus one day, converted by the named function.
            // RODO_ZANONIMIZOWANY starts at 0.
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("GUID_RODO_ADRESY_PRACOWNIKA", new ColumnType(ColumnDataType.UniqueIdentifier, default, default, default, isNullable: false, default, default, "newid()")));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODO_DATA", new ColumnType(ColumnDataType.Integer, default, default, default, isNullable: false, default, default, "[dbo].[WAPROERP_Func_DateTimeToClarionDate](getdate()-(1))")));
            tableData.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODO_ZANONIMIZOWANY", new ColumnType(ColumnDataType.TinyInt, default, default, default, isNullable: false, default, default, "0")));

            // The three columns together must be unique. For example, two rows for the same
            // employee with DATA_OD 80000 and TYP_ADRESU 'M' conflict, while a second row with a
            // different type or start date is accepted.
            tableData.UniqueConstraints.Add(new List<string>
            {
                "ID_PRACOWNIKA",
                "DATA_OD",
                "TYP_ADRESU",
            });

            // Called after the columns and the constraint are in place, so it receives the fully
            // built definition.
            tableData.ApplyPositionAndRequiredTables(position, requiredTables);

            var queryBatch = new ExportQueryBatch();
            // The query selects every declared column except ID_ADRESY_PRAC, in the same order as
            // the definition. Because the JOIN is an inner join, addresses whose ID_PRACOWNIKA is
            // null or has no matching PRACOWNIK row are left out of the export.
            queryBatch.SqlExport.Query = @"SELECT
                ADRESY_PRACOWNIKA.DATA_OD,
                ADRESY_PRACOWNIKA.WOJEWODZTWO,
                ADRESY_PRACOWNIKA.POWIAT,
                ADRESY_PRACOWNIKA.GMINA,
                ADRESY_PRACOWNIKA.MIEJSCOWOSC,
                ADRESY_PRACOWNIKA.KOD_POCZTOWY,
                ADRESY_PRACOWNIKA.POCZTA,
                ADRESY_PRACOWNIKA.ULICA,
                ADRESY_PRACOWNIKA.NR_DOMU,
                ADRESY_PRACOWNIKA.NR_LOKALU,
                ADRESY_PRACOWNIKA.TELEFON,
                ADRESY_PRACOWNIKA.FAKS,
                ADRESY_PRACOWNIKA.E_MAIL,
                ADRESY_PRACOWNIKA.SKRYTKA,
                ADRESY_PRACOWNIKA.AKTYWNY,
                PRACOWNIK.idExport AS ID_PRACOWNIKA,
                ADRESY_PRACOWNIKA.SYM_KRAJU,
                ADRESY_PRACOWNIKA.KP_DATA_OD,
                ADRESY_PRACOWNIKA.KP_ID_URZEDU_SKARBOWEGO,
                ADRESY_PRACOWNIKA.TYP_ADRESU,
                ADRESY_PRACOWNIKA.TELEX,
                ADRESY_PRACOWNIKA.KRAJ,
                ADRESY_PRACOWNIKA.GUID_RODO_ADRESY_PRACOWNIKA,
                ADRESY_PRACOWNIKA.RODO_DATA,
                ADRESY_PRACOWNIKA.RODO_ZANONIMIZOWANY
            FROM ADRESY_PRACOWNIKA
            JOIN PRACOWNIK ON ADRESY_PRACOWNIKA.ID_PRACOWNIKA = PRACOWNIK.ID_PRACOWNIKA";

            // The query batch is attached last, so the returned definition carries both its
            // structure and the way its data is read from the source.
            tableData.ExportQueryBatch = queryBatch;

            return tableData;
        }

    }
}
