using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using System.Collections.Generic;
using SyvaNix.Services.Validators;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent;

/// <summary>
/// Describes the delivery-address table that is copied from the source database into the target,
/// keyed per contractor through KONTRAHENT.
/// </summary>
public class MiejsceDostawy
{
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // The source schema is KONTRAHENT, so the addresses are gathered under their owning
        // contractor.
        var tableData = new TableData(
            schemaName: "MIEJSCE_DOSTAWY",
            sourceSchemaName: "KONTRAHENT",
            printableName: "Miejsce dostawy",
            rank: TableRank.Pierwszy
        )
        {
            StructureColumns =
            {
                new("ID_MIEJSCA_DOSTAWY", new(ColumnDataType.Identyfikator, primary: true, notNull: true)),
                new("ID_KONTRAHENTA", new(ColumnDataType.Identyfikator, onCreateUseNotNull: true)),
                new("SYM_KRAJU", new(ColumnDataType.Tekst, 3, onCreateUseNotNull: true)),
                new("KOD_POCZTOWY", new(ColumnDataType.Tekst, 20, onCreateUseNotNull: true)),
                new("MIEJSCOWOSC", new(ColumnDataType.Tekst, 50, onCreateUseNotNull: true)),
                new("ULICA_LOKAL", new(ColumnDataType.Tekst, 50, onCreateUseNotNull: true)),
                new("FIRMA", new(ColumnDataType.Tekst, 100)),
                new("ODBIORCA", new(ColumnDataType.Tekst, 100)),
                new("TEL", new(ColumnDataType.Tekst, 50, onCreateUseNotNull: true)),
                new("EMAIL", new(ColumnDataType.Tekst, 50, onCreateUseNotNull: true)),
                new("OPIS", new(ColumnDataType.Tekst, 500, onCreateUseNotNull: true)),
                new("TYP_ADRESU", new(ColumnDataType.Liczba)),
                new("ID_FIRMY_MIEJSCA", new(ColumnDataType.Identyfikator, onCreateUseNotNull: true)),
                new("KOD_OPERATORA", new(ColumnDataType.Tekst, 30, onCreateUseNotNull: true)),
                new("KOD_PUNKTU", new(ColumnDataType.Tekst, 20, onCreateUseNotNull: true)),
                new("ARCHIWALNE", new(ColumnDataType.Boolean, onCreateUseNotNull: true)),
                new("GUID_RODO_MIEJSCE_DOSTAWY", new(ColumnDataType.Guid, onCreateUseNotNull: false, defaultValue: "newid()")),
                new("RODO_DATA", new(ColumnDataType.Liczba)),
                new("RODO_ZANONIMIZOWANY", new(ColumnDataType.Boolean))
            },
            UniqueConstraints =
            {
                new(){"ID_MIEJSCA_DOSTAWY"},
            }
        };

        // Applied before the export batch is attached, so the position and dependency list are set
        // whether or not an export runs.
        tableData.ApplyPositionAndRequiredTables(position, requiredTables);

        // ID_MIEJSCA_DOSTAWY is not selected, so the target assigns its own key. ID_KONTRAHENTA is
        // replaced by the contractor's idExport, which keeps each address pointing at the
        // contractor row as it exists after export.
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

        // Addresses whose EMAIL value fails the email check are caught by this validator on the
        // EMAIL column. The column name must match the one declared above.
        tableData.Validators.Add(new EmailValidator("EMAIL"));
        tableData.ExportQueryBatch = exportQueryBatch;

        return tableData;
    }
}
