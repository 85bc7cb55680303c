/*
 * Builds the TableData that copies customer addresses into ADRESY_KONTRAHENTA, under the
 * KONTRAHENT parent of the Kontrahent root. The columns and unique rule are set first, then
 * position and required tables are applied, and last the export query is attached. The query
 * replaces each source customer id with KONTRAHENT.idExport, so KONTRAHENT has to be exported with
 * idExport filled before this query runs. For example, an address of customer 5 whose KONTRAHENT
 * row has idExport 120 is written with ID_KONTRAHENTA 120.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent;

/// <summary>
/// Describes ADRESY_KONTRAHENTA, dated address rows for each customer.
/// </summary>
public class AdresyKontrahenta {
    /// <summary>
    /// Returns a new definition on each call and passes position and requiredTables unchanged to
    /// ApplyPositionAndRequiredTables. Of the 14 columns, only ID_KONTRAHENTA, DATA_OD,
    /// GUID_RODO_ADRESY_KONTRAHENTA, RODO_DATA and RODO_ZANONIMIZOWANY are not nullable. The
    /// defaults newid() and 0 are SQL text that the target uses when no value is supplied.
    /// </summary>
    public static TableData CreateTableData(int position, List<string> requiredTables) {
        // The unique rule includes the generated ID_ADRESY_KONTRAHENTA, so one customer may have
        // several addresses with the same DATA_OD.
        TableData adresyKontrahentaTableData = new TableData(
            name: "ADRESY_KONTRAHENTA",
            parent: "KONTRAHENT",
            root: "Kontrahent"
        ) {
            StructureColumns = {
                new("ID_ADRESY_KONTRAHENTA", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isPrimaryKey: true, isAutoIncrement: true)),
                new("ID_KONTRAHENTA", new ColumnType(ColumnDataType.Numeric, null, 18, 0)),
                new("DATA_OD", new ColumnType(ColumnDataType.Integer)),
                new("NAZWA_PELNA",new ColumnType(ColumnDataType.Varchar, 200, isNullable: true)),
                new("SYM_KRAJU",new ColumnType(ColumnDataType.Varchar, 3, isNullable: true)),
                new("KOD_POCZTOWY", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true)),
                new("MIEJSCOWOSC",new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)),
                new("ULICA_LOKAL", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)),
                new("WOJEWODZTWO", new ColumnType(ColumnDataType.Varchar, 30, isNullable: true)),
                new("NIP", new ColumnType(ColumnDataType.Varchar, 30, isNullable: true)),
                new("POWIAT", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)),
                new("GUID_RODO_ADRESY_KONTRAHENTA", new ColumnType(ColumnDataType.UniqueIdentifier, defaultValue: "newid()")),
                new("RODO_DATA", new ColumnType(ColumnDataType.Integer)),
                new("RODO_ZANONIMIZOWANY", new ColumnType(ColumnDataType.TinyInt, defaultValue: "0"))
            },
            UniqueConstraints = {
                new List<string>{ "ID_KONTRAHENTA", "DATA_OD", "ID_ADRESY_KONTRAHENTA" }
            }
        };

        // Runs after the columns and unique rule are complete and before the export batch is
        // attached, in the same order as the other definitions.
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
        // The caller receives a definition with its columns, its constraint, its ordering data and
        // its single export query.
        return adresyKontrahentaTableData;
    }
}
