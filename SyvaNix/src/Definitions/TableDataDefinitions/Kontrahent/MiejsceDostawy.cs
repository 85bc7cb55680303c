/*
 * Builds the schema and export definition for delivery-address rows that belong to a KONTRAHENT
 * record. CreateTableData declares the columns and the key, then passes the caller's position and
 * required-table list to the TableData. It then attaches a SELECT that reads each row joined to
 * its KONTRAHENT owner, and a validator for the EMAIL column. Nothing is kept between calls, so
 * each call returns a freshly built definition.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using System.Collections.Generic;
using SyvaNix.Services.Validators;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent;

public class MiejsceDostawy
{
    /// <summary>
    /// position and requiredTables are not inspected here; they go unchanged to
    /// ApplyPositionAndRequiredTables after the columns and the constraint are in place.
    /// </summary>
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // ID_MIEJSCA_DOSTAWY is the auto-increment primary key, so the export SELECT leaves it
        // out. The single unique constraint repeats that key, and GUID_RODO_MIEJSCE_DOSTAWY falls
        // back to newid() when no value is given.
        var tableData = new TableData(
            name: "MIEJSCE_DOSTAWY",
            parent: "KONTRAHENT",
            root: "Miejsce dostawy"
        )
        {
            StructureColumns =
            {
                new("ID_MIEJSCA_DOSTAWY", new(ColumnDataType.T_ID_TYP, isPrimaryKey: true, isNullable: false, isAutoIncrement: true)),
                new("ID_KONTRAHENTA", new(ColumnDataType.T_ID_TYP, isNullable: false)),
                new("SYM_KRAJU", new(ColumnDataType.Varchar, 3, isNullable: false)),
                new("KOD_POCZTOWY", new(ColumnDataType.Varchar, 20, isNullable: false)),
                new("MIEJSCOWOSC", new(ColumnDataType.Varchar, 50, isNullable: false)),
                new("ULICA_LOKAL", new(ColumnDataType.Varchar, 50, isNullable: false)),
                new("FIRMA", new(ColumnDataType.Varchar, 100)),
                new("ODBIORCA", new(ColumnDataType.Varchar, 100)),
                new("TEL", new(ColumnDataType.Varchar, 50, isNullable: false)),
                new("EMAIL", new(ColumnDataType.Varchar, 50, isNullable: false)),
                new("OPIS", new(ColumnDataType.Varchar, 500, isNullable: false)),
                new("TYP_ADRESU", new(ColumnDataType.Integer)),
                new("ID_FIRMY_MIEJSCA", new(ColumnDataType.T_ID_TYP, isNullable: false)),
                new("KOD_OPERATORA", new(ColumnDataType.Varchar, 30, isNullable: false)),
                new("KOD_PUNKTU", new(ColumnDataType.Varchar, 20, isNullable: false)),
                new("ARCHIWALNE", new(ColumnDataType.TinyInt, isNullable: false)),
                new("GUID_RODO_MIEJSCE_DOSTAWY", new(ColumnDataType.UniqueIdentifier, isNullable: true, defaultValue: "newid()")),
                new("RODO_DATA", new(ColumnDataType.Integer)),
                new("RODO_ZANONIMIZOWANY", new(ColumnDataType.TinyInt))
            },
            UniqueConstraints =
            {
                new(){"ID_MIEJSCA_DOSTAWY"},
            }
        };

        tableData.ApplyPositionAndRequiredTables(position, requiredTables);

        // The SELECT puts KONTRAHENT.idExport under the name ID_KONTRAHENTA, so each exported
        // address points at its owner's exported identifier rather than the source key. The inner
        // JOIN drops any address whose ID_KONTRAHENTA has no matching KONTRAHENT row.
        var exportQueryBatch = new ExportQueryBatch
        {
            SqlExport =
            {
                Query = @"SELECT
            KONTRAHENT.idExport AS ID_KONTRAHENTA,
            MIEJSCE_DOSTAWY.SYM_KRAJU,
            MIEJSCE_DOSTAWY.KOD_POCZTOWY,
            MIEJSCE_DOSTAWY.MIEJSCOWOSC,
            MIEJSCE_DOSTAWY.ULICA_LOKAL,
            MIEJSCE_DOSTAWY.FIRMA,
            MIEJSCE_DOSTAWY.ODBIORCA,
            MIEJSCE_DOSTAWY.TEL,
            MIEJSCE_DOSTAWY.EMAIL,
            MIEJSCE_DOSTAWY.OPIS,
            MIEJSCE_DOSTAWY.TYP_ADRESU,
            MIEJSCE_DOSTAWY.ID_FIRMY_MIEJSCA,
            MIEJSCE_DOSTAWY.KOD_OPERATORA,
            MIEJSCE_DOSTAWY.KOD_PUNKTU,
            MIEJSCE_DOSTAWY.ARCHIWALNE,
            MIEJSCE_DOSTAWY.GUID_RODO_MIEJSCE_DOSTAWY,
            MIEJSCE_DOSTAWY.RODO_DATA,
            MIEJSCE_DOSTAWY.RODO_ZANONIMIZOWANY
        FROM MIEJSCE_DOSTAWY
        JOIN KONTRAHENT 
            ON MIEJSCE_DOSTAWY.ID_KONTRAHENTA = KONTRAHENT.ID_KONTRAHENTA",
            }
        };

        // The validator is bound to the column by the string "EMAIL", so renaming that column
        // above also requires changing this argument.
        tableData.Validators.Add(new EmailValidator("EMAIL"));
        tableData.ExportQueryBatch = exportQueryBatch;

        return tableData;
    }
}
