/*
 * Builds the BANKI table definition, a child of KONTRAHENT under the Kontrahent root, and records
 * which class generates its data. The initializer declares only ID_BANKU, and the remaining
 * columns are appended afterwards in the order listed. Two unique constraints are then added, and
 * the caller's position and required tables are applied before the generator name is set. No
 * export batch is assigned here.
 */
using Shared.DataStructures;
using Shared.Enums;
using System.Collections.Generic;
using System.Security.Cryptography;
using SyvaNix.Definitions.DataGeneratorDefinitions;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Bank
{
    public static class Banki
    {
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            var data = new TableData(
                name: "BANKI",
                parent: "KONTRAHENT",
                root: "Kontrahent")
            {
                StructureColumns = {
                new("ID_BANKU", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: false, isAutoIncrement: true))
                }
            };

            data.StructureColumns.Add(new ("SYMBOL", new ColumnType(ColumnDataType.Varchar, length: 10)));
            data.StructureColumns.Add(new ("NAZWA", new ColumnType(ColumnDataType.Varchar, length: 100)));
            data.StructureColumns.Add(new("NUMER_BANKU", new ColumnType(ColumnDataType.Varchar, length: 8)));
            data.StructureColumns.Add(new("MIEJSCOWOSC", new ColumnType(ColumnDataType.Varchar, length: 50)));
            data.StructureColumns.Add(new("ULICA_LOKAL", new ColumnType(ColumnDataType.Varchar, length: 50)));
            data.StructureColumns.Add(new("KOD_POCZTOWY", new ColumnType(ColumnDataType.Varchar, length: 20)));
            data.StructureColumns.Add(new("TEL", new ColumnType(ColumnDataType.Varchar, length: 50)));
            data.StructureColumns.Add(new("E_MAIL", new ColumnType(ColumnDataType.Varchar, length: 50)));
            data.StructureColumns.Add(new("SEMAFOR", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0)));
            data.StructureColumns.Add(new("FLAGA_STANU", new ColumnType(ColumnDataType.TinyInt, defaultValue: "0")));
            data.StructureColumns.Add(new("ADRES_WWW", new ColumnType(ColumnDataType.Varchar, length: 50)));
            data.StructureColumns.Add(new("SWIFT", new ColumnType(ColumnDataType.Varchar, length: 20, defaultValue: "''")));

            // Each inner list is one constraint. NUMER_BANKU must be unique on its own, while the
            // second list forbids only a repeated SEMAFOR and ID_BANKU pair, so SEMAFOR 5 with
            // ID_BANKU 1 and SEMAFOR 5 with ID_BANKU 2 can both exist.
            data.UniqueConstraints.Add(new List<string>() { "NUMER_BANKU" });
            data.UniqueConstraints.Add(new List<string>() { "SEMAFOR", "ID_BANKU" } );

            data.ApplyPositionAndRequiredTables(position, requiredTables);

            // Using nameof keeps the stored string in step with the generator class if that class
            // is renamed.
            data.DataGeneratorClassName = nameof(BankiDataGenerator);
            return data;
        }

    }
}
