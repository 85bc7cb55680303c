using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using static Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent;

/// <summary>
/// Describes ADRESY_KONTRAHENTA, dated address rows for each customer.
/// </summary>
public class AdresyKontrahenta {
    public static TableData CreateTableData(int position, List<string> requiredTables) {
        // The unique rule includes the generated ID_ADRESY_KONTRAHENTA, so one customer may have
        // several addresses with the same DATA_OD.
        TableData adresyKontrahentaTableData = new TableData(
            tableName: "ADRESY_KONTRAHENTA",
            idTableName: "KONTRAHENT",
            module: "Kontrahent",
            partitionSize: 0
        ) {
            StructureColumns = {
                { "ID_ADRESY_KONTRAHENTA", new ColumnType(ColumnDataType.TEXT, isPrimaryKey: true, isAutoIncrement: true) },
                { "ID_KONTRAHENTA", new ColumnType(ColumnDataType.TEXT) },
                { "DATA_OD", new ColumnType(ColumnDataType.DATE) },
                { "NAZWA_PELNA",new ColumnType(ColumnDataType.STRING, 200, isNullable: true) },
                { "SYM_KRAJU",new ColumnType(ColumnDataType.STRING, 3, isNullable: true) },
                { "KOD_POCZTOWY", new ColumnType(ColumnDataType.STRING, 20, isNullable: true) },
                { "MIEJSCOWOSC",new ColumnType(ColumnDataType.STRING, 50, isNullable: true) },
                { "ULICA_LOKAL", new ColumnType(ColumnDataType.STRING, 50, isNullable: true) },
                { "WOJEWODZTWO", new ColumnType(ColumnDataType.STRING, 30, isNullable: true) },
                { "NIP", new ColumnType(ColumnDataType.STRING, 30, isNullable: true) },
                { "POWIAT", new ColumnType(ColumnDataType.STRING, 50, isNullable: true) },
                { "GUID_RODO_ADRESY_KONTRAHENTA", new ColumnType(ColumnDataType.GUID, defaultValueSql: "newid()") },
                { "RODO_DATA", new ColumnType(ColumnDataType.DATETIME) },
                { "RODO_ZANONIMIZOWANY", new ColumnType(ColumnDataType.BOOL, defaultValueSql: "0") }
            },
            UniqueConstraints = {
                new List<string>{ "ID_KONTRAHENTA", "DATA_OD", "ID_ADRESY_KONTRAHENTA" }
            }
        };

        adresyKontrahentaTableData.ApplyPositionAndRequiredTables(position, requiredTables);

        // Addresses whose customer has no KONTRAHENT row are dropped by the inner join;
        // ID_ADRESY_KONTRAHENTA is not exported because it is generated on the target.
        adresyKontrahentaTableData.ExportQueryBatch = new ExportQueryBatch() {
            SqlExport = {
            Query = @"SELECT
                KONTRAHENT.idExport AS ID_KONTRAHENTA,
                ADRESY_KONTRAHENTA.DATA_OD,
                ADRESY_KONTRAHENTA.NAZWA_PELNA,
                ADRESY_KONTRAHENTA.SYM_KRAJU,
                ADRESY_KONTRAHENTA.KOD_POCZTOWY,
                ADRESY_KONTRAHENTA.MIEJSCOWOSC,
                ADRESY_KONTRAHENTA.ULICA_LOKAL,
                ADRESY_KONTRAHENTA.WOJEWODZTWO,
                ADRESY_KONTRAHENTA.NIP,
                ADRESY_KONTRAHENTA.POWIAT,
                ADRESY_KONTRAHENTA.GUID_RODO_ADRESY_KONTRAHENTA,
                ADRESY_KONTRAHENTA.RODO_DATA,
                ADRESY_KONTRAHENTA.RODO_ZANONIMIZOWANY
            FROM ADRESY_KONTRAHENTA
            JOIN KONTRAHENT ON ADRESY_KONTRAHENTA.ID_KONTRAHENTA = KONTRAHENT.ID_KONTRAHENTA"
        }
        };
        return adresyKontrahentaTableData;
    }
}
