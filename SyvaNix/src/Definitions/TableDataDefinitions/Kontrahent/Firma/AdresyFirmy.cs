/*
 * Describes a company address table. CreateTableData builds one TableData with its column layout
 * and applies the caller's position and required-table list. It then attaches a SQL query that
 * reads the rows back out. Columns are added in a fixed order: two through the object initializer
 * and the rest through StructureColumns.Add. The query lists the same non-key columns in that
 * order, but fills the company key from the joined FIRMA table.
 */
using System.Collections.Generic;
using Shared.DataStructures.ExportQuery;
using Shared.DataStructures;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma
{
    public class AdresyFirmy
    {
        /// <summary>
        /// Each call constructs a new TableData. position and requiredTables are only passed on to
        /// ApplyPositionAndRequiredTables.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // ID_ADRESY_FIRMY is the only column marked both primary key and auto-increment, and
            // the export query leaves it out of its select list. ID_FIRMY is nullable, even though
            // the query fills it through a join.
            var structureFields = new TableData("ADRESY_FIRMY", 
                "FIRMA", 
                "Kontrahent")
            {
                StructureColumns =
                {
                    new KeyValuePair<string, ColumnType>("ID_ADRESY_FIRMY", new ColumnType(ColumnDataType.Numeric, isAutoIncrement: true, precision: 18, scale: 0, isPrimaryKey: true)),
                    new KeyValuePair<string, ColumnType>("ID_FIRMY", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)),
                }
            };
            // Every column added from here on is nullable except the last three, which are not
            // given isNullable and instead carry default values. Varchar lengths range from 3 here
            // to 200 for NAZWA_PELNA.
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("SYM_KRAJU", new ColumnType(ColumnDataType.Varchar, length: 3, isNullable: true)));
            // DATA_OD is an Integer rather than a date type, while KP_DATA_OD further down uses
            // DateTime. The export query copies both unchanged.
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DATA_OD", new ColumnType(ColumnDataType.Integer, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("WOJEWODZTWO", new ColumnType(ColumnDataType.Varchar, length: 30 , isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POWIAT", new ColumnType(ColumnDataType.Varchar, length: 40, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("GMINA", new ColumnType(ColumnDataType.Varchar, length: 40, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("MIEJSCOWOSC", new ColumnType(ColumnDataType.Varchar, length: 40, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KOD_POCZTOWY", new ColumnType(ColumnDataType.Varchar, length: 20, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POCZTA", new ColumnType(ColumnDataType.Varchar, length: 40, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ULICA", new ColumnType(ColumnDataType.Varchar, length: 40, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_DOMU", new ColumnType(ColumnDataType.Varchar, length: 10, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_LOKALU", new ColumnType(ColumnDataType.Varchar, length: 10, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TELEFON", new ColumnType(ColumnDataType.Varchar, length: 50, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("FAKS", new ColumnType(ColumnDataType.Varchar, length: 50, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("E_MAIL", new ColumnType(ColumnDataType.Varchar, length: 50, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("SKRYTKA", new ColumnType(ColumnDataType.Varchar, length: 10, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("AKTYWNY", new ColumnType(ColumnDataType.TinyInt, isNullable: true)));
            // TYP_ADRESU is the only nullable column with a default. The value includes SQL
            // quotes, so it is the character literal S rather than a column or function reference.
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TYP_ADRESU", new ColumnType(ColumnDataType.Char, length: 1, isNullable: true, defaultValue: "'S'")));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_DATA_OD", new ColumnType(ColumnDataType.DateTime, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_URZEDU_SKARBOWEGO", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NAZWA_PELNA", new ColumnType(ColumnDataType.Varchar, length: 200, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TELEX", new ColumnType(ColumnDataType.Varchar, length: 50, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KRAJ", new ColumnType(ColumnDataType.Varchar, length: 50, isNullable: true)));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ZAKONCZENIE", new ColumnType(ColumnDataType.TinyInt, isNullable: true)));
            // newid() gives a row a fresh uniqueidentifier only when an insert leaves this column
            // out. The export query still selects it.
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("GUID_RODO_ADRESY_FIRMY", new ColumnType(ColumnDataType.UniqueIdentifier, defaultValue: "newid()")));
            // The default is SQL text: getdate()-(1) is one day before the current server date and
            // time. It is passed through a dbo scalar function whose result fills this Integer
            // column, the same type as DATA_OD.
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODO_DATA", new ColumnType(ColumnDataType.Integer, defaultValue: "[dbo].[WAPROERP_Func_DateTimeToClarionDate](getdate()-(1))")));
            structureFields.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODO_ZANONIMIZOWANY", new ColumnType(ColumnDataType.TinyInt, defaultValue: "0")));

            // Position and required tables are applied after every column is added and before the
            // export batch is attached. The other definitions follow the same order.
            structureFields.ApplyPositionAndRequiredTables(position, requiredTables);

            // A new ExportQueryBatch is created and only SqlExport.Query is set. The query source,
            // parameters and any pre-export queries keep whatever the constructor gives them.
            structureFields.ExportQueryBatch = new ExportQueryBatch();
            // The inner JOIN drops addresses whose ID_FIRMY is null or matches no FIRMA row. A
            // company with several addresses yields one row per address. The output column named
            // ID_FIRMY carries FIRMA.idExport, not the address row's own ID_FIRMY value.
            structureFields.ExportQueryBatch.SqlExport.Query = @"SELECT
                FIRMA.idExport AS ID_FIRMY,
                ADRESY_FIRMY.SYM_KRAJU,
                ADRESY_FIRMY.DATA_OD,
                ADRESY_FIRMY.WOJEWODZTWO,
                ADRESY_FIRMY.POWIAT,
                ADRESY_FIRMY.GMINA,
                ADRESY_FIRMY.MIEJSCOWOSC,
                ADRESY_FIRMY.KOD_POCZTOWY,
                ADRESY_FIRMY.POCZTA,
                ADRESY_FIRMY.ULICA,
                ADRESY_FIRMY.NR_DOMU,
                ADRESY_FIRMY.NR_LOKALU,
                ADRESY_FIRMY.TELEFON,
                ADRESY_FIRMY.FAKS,
                ADRESY_FIRMY.E_MAIL,
                ADRESY_FIRMY.SKRYTKA,
                ADRESY_FIRMY.AKTYWNY,
                ADRESY_FIRMY.TYP_ADRESU,
                ADRESY_FIRMY.KP_DATA_OD,
                ADRESY_FIRMY.ID_URZEDU_SKARBOWEGO,
                ADRESY_FIRMY.NAZWA_PELNA,
                ADRESY_FIRMY.TELEX,
                ADRESY_FIRMY.KRAJ,
                ADRESY_FIRMY.ZAKONCZENIE,
                ADRESY_FIRMY.GUID_RODO_ADRESY_FIRMY,
                ADRESY_FIRMY.RODO_DATA,
                ADRESY_FIRMY.RODO_ZANONIMIZOWANY
            FROM ADRESY_FIRMY
            JOIN FIRMA ON ADRESY_FIRMY.ID_FIRMY = FIRMA.ID_FIRMY";

            return structureFields;

        }
    }
}
