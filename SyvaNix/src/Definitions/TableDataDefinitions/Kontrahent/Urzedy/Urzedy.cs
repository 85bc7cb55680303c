/*
 * Describes an offices table and a two-step export for it. CreateTableData declares the columns
 * and a unique constraint, then applies position and required tables. It builds an
 * ExportQueryBatch whose pre-export query reads the highest ID_URZEDU from MS SQL and whose main
 * query reads rows from SQLite. The main query adds that maximum to each ID. The pre-export result
 * supplies the main query's @0 parameter, so it has to be available before the main query runs.
 */
using System.Collections.Generic;
using Shared.DataStructures.ExportQuery;
using Shared.DataStructures;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Urzedy
{
    public class Urzedy
    {
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // ID_URZEDU is the primary key but, unlike the address table's key, is not marked
            // auto-increment. Its values come from the export query.
            var structureFields = new TableData("URZEDY", "KONTRAHENT", "Kontrahent")
            {
                StructureColumns =
                {
                new KeyValuePair<string, ColumnType>("ID_URZEDU", new ColumnType(ColumnDataType.Numeric, isPrimaryKey: true, precision: 18, scale: 0))
                }
            };
            // Apart from the key, NAZWA is the only column not marked nullable.
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NAZWA", new ColumnType(ColumnDataType.Varchar, length: 60)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KOD_POCZTOWY", new ColumnType(ColumnDataType.Varchar, length: 20, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("MIEJSCOWOSC", new ColumnType(ColumnDataType.Varchar, length: 50, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ULICA_LOKAL", new ColumnType(ColumnDataType.Varchar, length: 50, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TELEFON", new ColumnType(ColumnDataType.Varchar, length: 50, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("E_MAIL", new ColumnType(ColumnDataType.Varchar, length: 50, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TYP_URZEDU", new ColumnType(ColumnDataType.Char, length: 3, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_RACHUNKU", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_RACHUNKU_PD", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_RACHUNKU_VAT", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("SEMAFOR", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)));
            // FLAGA_STANU is the only column given a default, 0.
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("FLAGA_STANU", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DOS_KOD", new ColumnType(ColumnDataType.Varchar, length: 5, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("BANK_NAZWA", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("BANK_KONTO", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KONTO_WN", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KONTO_MA", new ColumnType(ColumnDataType.Varchar, length: 100, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KOD_US", new ColumnType(ColumnDataType.Varchar, length: 10, isNullable: true)));
            // Adds one unique constraint spanning SEMAFOR and ID_URZEDU together, in that column
            // order.
            structureFields.UniqueConstraints.Add(new List<string> { "SEMAFOR", "ID_URZEDU" });

            structureFields.ApplyPositionAndRequiredTables(position, requiredTables);

            // MAX returns NULL on an empty URZEDY, and ISNULL turns that into 0, so the offset is
            // zero and IDs pass through unchanged. Example: if the MS SQL table's highest
            // ID_URZEDU is 42, SQLite rows with IDs 1 and 5 are exported as 43 and 47. The binding
            // string names the MaxIdUrzedu alias, so renaming that alias means changing the string
            // too. Only ID_URZEDU is shifted; the ID_RACHUNKU columns are copied as read.
            structureFields.ExportQueryBatch = new ExportQueryBatch
            {
                PreExportSqlQueries = new List<ExportQueryCommand>()
                {
                    new ExportQueryCommand(ExportQuerySource.MsSQL, @"SELECT ISNULL(MAX(ID_URZEDU), 0) AS MaxIdUrzedu FROM URZEDY;", null)
                },
                SqlExport = new ExportQueryCommand(ExportQuerySource.SQLite, @"SELECT
                ID_URZEDU + @0 AS ID_URZEDU,
                NAZWA,
                KOD_POCZTOWY,
                MIEJSCOWOSC,
                ULICA_LOKAL,
                TELEFON,
                E_MAIL,
                TYP_URZEDU,
                ID_RACHUNKU,
                ID_RACHUNKU_PD,
                ID_RACHUNKU_VAT,
                SEMAFOR,
                FLAGA_STANU,
                DOS_KOD,
                BANK_NAZWA,
                BANK_KONTO,
                KONTO_WN,
                KONTO_MA,
                KOD_US
            FROM URZEDY", "[0][\'MaxIdUrzedu\']"),
            };


            return structureFields;

        }
    }
}
